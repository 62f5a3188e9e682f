/*
 * Compares single CFC items pairwise for project comparison, dispatching on the item kind to
 * field-by-field checks for pins, texts, elements, parameters and connections. Element comparison
 * walks nested pins, texts, parameters and inner items by position and finishes with bounds.
 * Execution order is compared only after Initialize has stored the two implementation objects. To
 * read that order, the comparer works out which implementation holds each element and prefers
 * their data-flow ordered copies, computing them on demand.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using PELTELOR.ElreVia.ProjectCompare;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.CFCObject
{
	[TypeGuid("{5564174A-90B5-40A8-A282-651885BB8E31}")]
	public class CFCItemComparer : ICFCItemComparer, PELTELOR.ElreVia.ProjectCompare.IDiffComparer
	{
		#region IDiffComparer Members
		/// <summary>
		/// Set only through Initialize; while either is null, element comparison skips the
		/// execution order check.
		/// </summary>
		private ICFCImplementationObject _leftImplObj;
		private ICFCImplementationObject _rightImplObj;

		public bool Equals(object leftItem, object rightItem, bool bIgnoreWhitespace, bool bIgnoreComments, bool bIgnoreProperties)
		{
			ICFCItem leftCFCItem = leftItem as ICFCItem, rightCFCItem = rightItem as ICFCItem;

			// Null or non-item arguments throw rather than compare, so callers must pass two CFC
			// items.
			if(leftCFCItem == null || rightCFCItem == null)
				throw new Exception("not CFCItems");

			// Exact runtime types must match; an item and an instance of a subclass are unequal
			// even if their data agree.
			if(leftItem.GetType() != rightItem.GetType())
				return false;

			if (leftCFCItem is ICFCPin)
			{
				return Equals(leftCFCItem as ICFCPin, rightCFCItem as ICFCPin, bIgnoreWhitespace);
			}
			else if (leftCFCItem is ICFCText) //Texts
			{
				return TextsEqual((leftCFCItem as ICFCText).Text, (rightCFCItem as ICFCText).Text, bIgnoreWhitespace);
			}
			else if (leftCFCItem is ICFCElement) 
			{
				// A comment element is compared only when comments are not ignored; with
				// bIgnoreComments set it falls through to the final return and counts as equal.
				// Top-level elements are compared with execution order included.
				if (((leftCFCItem as CFCCommentElement) != null && !bIgnoreComments) || (leftCFCItem as CFCCommentElement) == null)
					return Equals(leftCFCItem as ICFCElement, rightCFCItem as ICFCElement, bIgnoreWhitespace, true);
			}
			else if (leftCFCItem is ICFCPage)
			{
				// Pages always count as equal at this level, whatever their name or description.
				return true;
			}
			else if (leftCFCItem is ICFCParameter)
			{
				return Equals(leftCFCItem as ICFCParameter, rightCFCItem as ICFCParameter, bIgnoreWhitespace);
			}
			else if (leftCFCItem is ICFCConnection)
			{
				return Equals(leftCFCItem as ICFCConnection, rightCFCItem as ICFCConnection, bIgnoreWhitespace);
			}

			// Item kinds not matched above, and comment elements while comments are ignored, count
			// as equal.
			return true;
		}

		public int GetHashCode(object item, bool bIgnoreWhitespace, bool bIgnoreComments, bool bIgnoreProperties)
		{
			// A constant hash puts every item in one bucket, which stays consistent with Equals
			// for any flags, at the cost of lookups falling back to full comparisons.
			return 0;
		}

		#endregion

		//bCheckExecutionOrder specifies if ExecutionOrders of the leftElement and rightElement should be compared or not.
		private bool Equals(ICFCElement leftElement, ICFCElement rightElement, bool bIgnoreWhitespace, bool bCheckExecutionOrder)
		{
			if(leftElement.EnEno != rightElement.EnEno)
				return false;
			if(leftElement.HasEnEno != rightElement.HasEnEno)
				return false;
			if(leftElement.KindOfCall != rightElement.KindOfCall)
				return false;
			if(leftElement.MaxInputPinCount != rightElement.MaxInputPinCount)
				return false;
			if(leftElement.MaxOutputPinCount != rightElement.MaxOutputPinCount)
				return false;
			if(leftElement.MinInputPinCount != rightElement.MinInputPinCount)
				return false;
			if(leftElement.MinOutputPinCount != rightElement.MinOutputPinCount)
				return false;

			// Both elements must implement ICFCElement2; if either or both do not, they are
			// unequal, so PageArea is compared only for pairs that have it.
			ICFCElement2 leftElement2 = leftElement as ICFCElement2, rightElement2 = rightElement as ICFCElement2;

			//one of the two elements is not an ICFCElement2
			if ((leftElement2 != null && rightElement2 == null) ||
				(leftElement2 == null && rightElement2 != null) ||
				(leftElement2 == null && rightElement2 == null) )
				return false;

			//both elements are ICFCElement2
			if(leftElement2 != null && rightElement2 != null)
			{
				if(leftElement2.PageArea != rightElement2.PageArea)
					return false;
			}

			// Each nested list must be null on both sides or present on both, and present lists
			// are compared index by index, so the same pins in another order count as a change.
			if( (leftElement.Inputs != null && rightElement.Inputs == null) ||
				(leftElement.Inputs == null && rightElement.Inputs != null) )
				return false;

			if(leftElement.Inputs != null)
			{
				if(leftElement.Inputs.Count != rightElement.Inputs.Count)
					return false;

				for(int i = 0; i < leftElement.Inputs.Count; i++)
				{
					if(! Equals(leftElement.Inputs[i] as ICFCPin, rightElement.Inputs[i] as ICFCPin, bIgnoreWhitespace))
						return false;
				}
			}

			if( (leftElement.Outputs != null && rightElement.Outputs == null) ||
				(leftElement.Outputs == null && rightElement.Outputs != null))
				return false;

			if(leftElement.Outputs != null)
			{
				if(leftElement.Outputs.Count != rightElement.Outputs.Count)
					return false;

				for(int i = 0; i < leftElement.Outputs.Count; i++)
				{
					if(! Equals(leftElement.Outputs[i] as ICFCPin, rightElement.Outputs[i] as ICFCPin, bIgnoreWhitespace))
						return false;
				}
			}

			if( (leftElement.Texts != null && rightElement.Texts == null) ||
				(leftElement.Texts == null && rightElement.Texts != null) )
				return false;

			if(leftElement.Texts != null)
			{
				if(leftElement.Texts.Count != rightElement.Texts.Count)
					return false;
				for(int i = 0; i < leftElement.Texts.Count; i++)
				{
					if(! TextsEqual((leftElement.Texts[i] as ICFCText).Text , (rightElement.Texts[i] as ICFCText).Text, bIgnoreWhitespace))
						return false;
				}
			}

			if(leftElement.Parameters != null && rightElement.Parameters == null ||
				leftElement.Parameters == null && rightElement.Parameters != null)
				return false;

			if(leftElement.Parameters != null)
			{
				if(leftElement.Parameters.Count != rightElement.Parameters.Count)
					return false;

				for(int i = 0; i < leftElement.Parameters.Count; i++)
				{
					if(! Equals(leftElement.Parameters[i] as ICFCParameter, rightElement.Parameters[i] as ICFCParameter, bIgnoreWhitespace))
						return false;
				}
			}

			//compare execution order if possible
			if (bCheckExecutionOrder && _leftImplObj != null && _rightImplObj != null)
			{
				// Reached only when the caller asked for it and Initialize supplied both
				// implementations; OnlyExecutionOrderChanged passes false so it can test the order
				// on its own.
				if (ExecutionOrderChanged(leftElement, rightElement))
				{
					return false;
				}
			}

			if (leftElement.Items != null && rightElement.Items == null || leftElement.Items == null && rightElement.Items != null)
				return false;

			//comparison of inner items
			if(leftElement.Items != null)
			{
				// Inner items go back through the public Equals, which dispatches on their kind;
				// comments are never ignored there, so a changed inner comment element always
				// counts as a difference.
				if(leftElement.Items.Count != rightElement.Items.Count)
					return false;
				else
					for (int i=0;i<leftElement.Items.Count; i++)
						if (!Equals(leftElement.Items[i], rightElement.Items[i], bIgnoreWhitespace, false, false))
							return false;
			}

			if (leftElement is CFCInputElement && rightElement is CFCInputElement)
			{
				try
				{
					// Ids are compared only for input elements; if reading either Id throws, the
					// exception is swallowed and comparison goes on as if the Ids matched.
					if (leftElement.Id != rightElement.Id)
						return false;
				}
				catch
				{
				}
			}

			// Bounds are checked last, so an element that only moved on the page still counts as
			// changed.
			if (!leftElement.Bounds.Equals(rightElement.Bounds))
				return false;

			return true;
		}

		/// <summary>
		/// Collects the elements owning the destination pins of connections tied to the given pin.
		/// When a connection's destination pin object is not set, the pin is looked up by its id in
		/// impl instead; pins with no owning element are left out.
		/// </summary>
		private IList<ICFCElement> GetConnectedElementAtOutput(ICFCImplementationObject impl, ICFCPin pin)
		{
			if (impl == null)
				throw new ArgumentNullException(nameof(impl));
			if (pin == null)
				throw new ArgumentNullException(nameof(pin));

			var elements = new LList<ICFCElement>();
			var connections = Common.GetAssociatedConnections(impl, pin);
			if (connections != null)
			{
				foreach (var conn in connections)
				{
					ICFCElement conElement = null;
					if (conn.DestinationPin != null) //pin in implementation
						conElement = conn.DestinationPin.OwningList?.Owner as ICFCElement;
					else //pin in folded implementation
						conElement = impl.Find(conn.DestinationPinId).OwningList?.Owner as ICFCElement;
					if (conElement != null)
						elements.Add(conElement);
				}
			}

			return elements;
		}

		/// <summary>
		/// Returns true only when both elements carry an execution order, implementations for both
		/// sides can be resolved, and either their feedback start flags or their order numbers
		/// differ; every other case reports no change.
		/// </summary>
		private bool ExecutionOrderChanged(ICFCElement leftElement, ICFCElement rightElement)
		{
			//both of the elements support execution order otherwise false
			if (leftElement is ICFCItem4 && ((ICFCItem4)leftElement).HasExecutionOrder &&
					rightElement is ICFCItem4 && ((ICFCItem4)rightElement).HasExecutionOrder)
			{
				ICFCImplementationObject leftImplToUse;
				ICFCImplementationObject rightImplToUse;
				SelectImplementationObjectsForExecutionOrderComparison(leftElement, rightElement, out leftImplToUse, out rightImplToUse);

				if (leftImplToUse != null && rightImplToUse != null)
				{
					//IsFeedbackStart has to be equal for both elements
					if(leftElement is ICFCElement7 && rightElement is ICFCElement7 && ((ICFCElement7)leftElement).IsFeedbackStart != ((ICFCElement7)rightElement).IsFeedbackStart)
					{
						return true;
					}

					//execution order of leftElement and rightElement should be equal
					int leftExecOrder = leftImplToUse.GetExecutionOrder(leftElement);
					int rightExecOrder = rightImplToUse.GetExecutionOrder(rightElement);
					// For example, left order 3 and right order 5 report a change, while 4 and 4
					// do not.
					return (leftExecOrder != rightExecOrder);
				}
			}
			return false;
		}

		/// <summary>
		/// Both stored implementation objects must be set, since Find is called on each; the out
		/// values start as the stored left and right pair.
		/// </summary>
		private void SelectImplementationObjectsForExecutionOrderComparison(ICFCElement leftElement, ICFCElement rightElement, out ICFCImplementationObject leftImplToUse, out ICFCImplementationObject rightImplToUse)
		{
			leftImplToUse = _leftImplObj;
			rightImplToUse = _rightImplObj;

			//Swap if the assignment does not fit.
			if ( (_leftImplObj.Find(leftElement.Id) == null && _rightImplObj.Find(leftElement.Id) != null) ||
				(_rightImplObj.Find(rightElement.Id) == null && _leftImplObj.Find(rightElement.Id) != null) )
			{
				// Swapped when the left element is found only in the right implementation, or the
				// right element only in the left, so each element's order is read from the
				// implementation that contains it.
				leftImplToUse = _rightImplObj;
				rightImplToUse = _leftImplObj;
			}

			//Try use the OrderListOfImplementationObject as Implementation Object for the comparison.
			//Could result performance issue by calling OrderByDataFlow
			var orderedImpl = leftImplToUse as ICFCOrderedImplementationObject;
			if (orderedImpl != null)
			{
				//If no orderedImpl exists and the opened project does not use the legacy execution order, call UpdateDataFlow to determine the OrderedImplementationObject now.
				bool bLeftLegacy;
				// OrderByDataFlow runs only when no ordered copy exists yet and the project does
				// not use legacy execution order; otherwise the implementation is used as it is.
				if (orderedImpl.OrderedImplementationObject == null
					&& !Common.LegacyExecutionOrderIsUsed(leftImplToUse.OwnerObject.MetaObject.ProjectHandle, leftImplToUse.OwnerObject.MetaObject.ObjectGuid, out bLeftLegacy))
				{
					orderedImpl.OrderByDataFlow();
				}

				if (orderedImpl.OrderedImplementationObject != null)
				{
					leftImplToUse = orderedImpl.OrderedImplementationObject;
				}
			}

			var orderedImplRight = rightImplToUse as ICFCOrderedImplementationObject;
			if(orderedImplRight != null)
			{
				bool bRightLegacy;
				if (orderedImplRight.OrderedImplementationObject == null
					&& !Common.LegacyExecutionOrderIsUsed(rightImplToUse.OwnerObject.MetaObject.ProjectHandle, rightImplToUse.OwnerObject.MetaObject.ObjectGuid, out bRightLegacy))
				{
					orderedImplRight.OrderByDataFlow();
				}

				if (orderedImplRight.OrderedImplementationObject != null)
				{
					rightImplToUse = orderedImplRight.OrderedImplementationObject;
				}
			}
		}

		/// <summary>
		/// Pins compare on direction, negation and set/reset fields; both must also implement
		/// ICFCPin2 and share SetResetRef, and bIgnoreWhitespace is not consulted.
		/// </summary>
		private bool Equals(ICFCPin leftPin, ICFCPin rightPin, bool bIgnoreWhitespace)
		{
			if(leftPin.Direction != rightPin.Direction)
				return false;
			if(leftPin.Negated != rightPin.Negated)
				return false;
			if(leftPin.HasSetReset != rightPin.HasSetReset)
				return false;
			if(leftPin.SetReset != rightPin.SetReset)
				return false;

			ICFCPin2 leftPin2 = leftPin as ICFCPin2, rightPin2 = rightPin as ICFCPin2;

			//one of the two pins is not an ICFCPin2
			if ((leftPin2 != null && rightPin2 == null) ||
				(leftPin2 == null && rightPin2 != null) ||
				(leftPin2 == null && rightPin2 == null) )
				return false;

			//both pins are ICFCPin2
			if(leftPin2 != null && rightPin2 != null)
			{
				if(leftPin2.SetResetRef != rightPin2.SetResetRef)
					return false;
			}

			return true;
		}

		private bool Equals(ICFCText leftText, ICFCText rightText, bool bIgnoreWhitespace)
		{
			PropertyInfo[] pInfos = leftText.GetType().GetProperties(BindingFlags.DeclaredOnly);

			if (!ProcessProperties(pInfos, leftText, rightText, bIgnoreWhitespace))
				return false;

			return true;
		}

		/// <summary>
		/// String properties go through TextsEqual after ToString, so the whitespace flag applies;
		/// all other values use the object overload, which calls the left value's own Equals.
		/// </summary>
		private bool ProcessProperties(PropertyInfo[] propertyInfos, object leftObj, object rightObj, bool bIgnoreWhitespace)
		{
			foreach (PropertyInfo propInfo in propertyInfos)
			{
				if (propInfo.PropertyType == typeof(string))
				{
					if (!TextsEqual(propInfo.GetValue(leftObj, null).ToString(), propInfo.GetValue(rightObj, null).ToString(), bIgnoreWhitespace))
						return false;
				}
				else
				{
					if (!Equals(propInfo.GetValue(leftObj, null), propInfo.GetValue(rightObj, null), bIgnoreWhitespace))
						return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Identifier, initial value and value are compared as texts under the whitespace rule of
		/// TextsEqual.
		/// </summary>
		private bool Equals(ICFCParameter leftParameter, ICFCParameter rightParameter, bool bIgnoreWhitespace)
		{
			if ( !TextsEqual(leftParameter.Identifier, rightParameter.Identifier, bIgnoreWhitespace) )
				return false;

			if ( !TextsEqual(leftParameter.InitialValue, rightParameter.InitialValue, bIgnoreWhitespace) )
				return false;

			if ( !TextsEqual(leftParameter.Value, rightParameter.Value, bIgnoreWhitespace) )
				return false;

			// Only the class of the parameter type is compared, not the full type; an imported parameter has no type.
			if ( !TextsEqual(leftParameter.Type?.Class.ToString(), rightParameter.Type?.Class.ToString(), bIgnoreWhitespace) )
				return false;

			return true;
		}

		private bool Equals(ICFCPage leftPage, ICFCPage rightPage, bool bIgnoreWhitespace)
		{
			if (!TextsEqual(leftPage.Name.Text, rightPage.Name.Text, bIgnoreWhitespace))
				return false;
			if (!TextsEqual(leftPage.Description.Text, rightPage.Description.Text, bIgnoreWhitespace))
				return false;

			return true;
		}

		private bool Equals(ICFCConnection leftConnection, ICFCConnection rightConnection, bool bIgnoreWhitespace)
		{
			// All four pins must be resolved; a missing pin on either side makes the pair unequal,
			// even when both sides lack the same pin.
			if (leftConnection.SourcePin != null
			 && rightConnection.SourcePin != null
			 && leftConnection.DestinationPin != null
			 && rightConnection.DestinationPin != null)
			{
				// The connection is judged by the elements owning its source and destination pins,
				// not by the pins themselves.
				if (!Equals(leftConnection.SourcePin.OwningList.Owner as ICFCElement, rightConnection.SourcePin.OwningList.Owner as ICFCElement, bIgnoreWhitespace))
					return false;
				if (!Equals(leftConnection.DestinationPin.OwningList.Owner as ICFCElement, rightConnection.DestinationPin.OwningList.Owner as ICFCElement, bIgnoreWhitespace))
					return false;
				return true;
			}
			else
			{
				return false;
			}
		}

		private bool Equals(Object leftObj, Object rightObject, bool bIgnoreWhitespace)
		{
			// Falls back to the left object's own Equals; bIgnoreWhitespace has no effect here.
			return leftObj.Equals(rightObject);
		}

		private bool TextsEqual(string stLeft, string stRight, bool bIgnoreWhitespace)
		{
			// Empty and non-empty texts differ, and null and empty differ too, so null matches
			// only null. Texts must match after trimming, and raw differences are then forgiven
			// only with bIgnoreWhitespace set: " a" and "a" are equal only when ignoring
			// whitespace, while "a b" and "a  b" always differ, as do "" and " ".
			if ((string.IsNullOrEmpty(stLeft) && !string.IsNullOrEmpty(stRight)) ||
				(!string.IsNullOrEmpty(stLeft) && string.IsNullOrEmpty(stRight)) )
				return false;

			if (stLeft == null && stRight == null)
				return true;

			if ((stLeft == null && stRight != null) ||
				(stLeft != null && stRight == null))
				return false;

			if(stLeft.Trim() != stRight.Trim())
				return false;

			if(stLeft != stRight && !bIgnoreWhitespace)
				return false;

			return true;

		}

		/// <summary>
		/// Stores the two implementations used to look up execution order; passing null for either
		/// turns off the execution order check in element comparison.
		/// </summary>
		public void Initialize(ICFCImplementationObject implObjLeft, ICFCImplementationObject implObjRight)
		{
			_leftImplObj = implObjLeft;
			_rightImplObj = implObjRight;
		}

		/// <summary>
		/// Returns true only when the elements are equal with execution order left out and
		/// ExecutionOrderChanged then reports a difference; null elements give false.
		/// </summary>
		public bool OnlyExecutionOrderChanged(ICFCElement leftElement, ICFCElement rightElement, bool bIgnoreWhitespace, bool bIgnoreComments, bool bIgnoreProperties)
		{
			if (leftElement == null || rightElement == null)
			{
				return false;
			}

			if (Equals(leftElement, rightElement, bIgnoreWhitespace, false))
			{
				if (ExecutionOrderChanged(leftElement, rightElement))
				{
					return true;
				}
			}
			return false;
		}
	}
}
