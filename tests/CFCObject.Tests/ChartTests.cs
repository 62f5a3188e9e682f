/*
 * Tests the item model of a CFC chart. NewChart builds a POU implementation that holds an input
 * element, an output element and a connection from the input's first output pin to the output's
 * first input pin. The facts check that every item, pin and text gets its own id and is found by
 * Find, that removing an element detaches its connection, that text changes raise ItemChanged only
 * while the text is modifiable, and that Clone makes an equal chart that shares no item with the
 * original.
 */
using System.Collections.Generic;
using System.Linq;
using Example;
using PELTELOR.ElreVia.CFCObject;
using PELTELOR.ElreVia.POUObject;
using Xunit;

namespace CFCObject.Tests
{
	public class ChartTests
	{
		/// <summary>
		/// Program.Start runs before each chart is built. The connection is added to Items before
		/// its pins are set.
		/// </summary>
		static ICFCImplementationObject NewChart(out CFCInputElement a, out CFCOutputElement c, out CFCConnection conn)
		{
			Program.Start();
			ICFCImplementationObject impl = (ICFCImplementationObject)((HostPou)Program.CreateObject(new CFCImplementationObjectFactory()).Object).Implementation;
			a = new CFCInputElement();
			c = new CFCOutputElement();
			impl.Items.Add(a);
			impl.Items.Add(c);
			conn = new CFCConnection();
			impl.Items.Add(conn);
			conn.SourcePin = (ICFCPin)a.Outputs[0];
			conn.DestinationPin = (ICFCPin)c.Inputs[0];
			return impl;
		}

		[Fact]
		public void ItemsGetIdsAndAreFoundWithTheirPinsAndTexts()
		{
			ICFCImplementationObject impl = NewChart(out CFCInputElement a, out CFCOutputElement c, out CFCConnection conn);
			ICFCItem[] items = { a, c, conn, a.Outputs[0], a.Texts[0], c.Inputs[0], c.Texts[0] };
			// Seven items (three elements, two pins, two texts) must yield seven distinct positive
			// ids.
			Assert.Equal(items.Length, items.Select(i => i.Id).Where(id => id > 0).Distinct().Count());
			Assert.All(items, i => Assert.Same(i, impl.Find(i.Id)));
			Assert.Same(a.Outputs[0], conn.SourcePin);
			Assert.Same(c.Inputs[0], conn.DestinationPin);
			// Removing the input element also drops its pin from Find and clears the connection's
			// SourcePin.
			impl.Items.Remove(a);
			Assert.Null(impl.Find(a.Outputs[0].Id));
			Assert.Null(conn.SourcePin);
		}

		[Fact]
		public void TextChangesAreRaisedUnlessTheTextIsFixed()
		{
			NewChart(out CFCInputElement a, out _, out _);
			ICFCText text = (ICFCText)a.Texts[0];
			List<CFCItemChangedEventArgs> changes = new List<CFCItemChangedEventArgs>();
			text.ItemChanged += (s, e) => changes.Add(e);
			text.Text = "x";
			Assert.Equal(("Text", "", "x"), (changes.Single().PropertyName, (string)changes[0].OldValue, (string)changes[0].NewValue));
			// With Modifiable false, the assignment below leaves Text at "x" and raises no second
			// change.
			text.Modifiable = false;
			text.Text = "y";
			Assert.Equal("x", text.Text);
			Assert.Single(changes);
		}

		[Fact]
		public void CloneIsEqualAndSharesNoItem()
		{
			ICFCImplementationObject impl = NewChart(out CFCInputElement a, out _, out CFCConnection conn);
			((ICFCText)a.Texts[0]).Text = "a";
			impl.Items.Add(new CFCComposerElement());
			impl.Items.Add(new CFCSelectorElement());
			impl.Items.Add(new CFCSourceConnectionMark());
			ICFCImplementationObject clone = (ICFCImplementationObject)impl.Clone();
			Assert.Equal(impl.Items.Cast<ICFCItem>().Select(i => i.Id), clone.Items.Cast<ICFCItem>().Select(i => i.Id));
			// Checks every top-level item together with each element's input pins, output pins and
			// texts: the clone holds an equal item under the same id, but a different instance.
			foreach (ICFCItem item in impl.Items.Cast<ICFCItem>().Concat(impl.Items.OfType<ICFCElement>().SelectMany(e => e.Inputs.Cast<ICFCItem>().Concat(e.Outputs.Cast<ICFCItem>()).Concat(e.Texts.Cast<ICFCItem>()))))
			{
				Assert.Equal(item, clone.Find(item.Id));
				Assert.NotSame(item, clone.Find(item.Id));
			}
			ICFCConnection cloned = (ICFCConnection)clone.Find(conn.Id);
			// The cloned connection points at the cloned pin, not the original one.
			Assert.Same(clone.Find(a.Outputs[0].Id), cloned.SourcePin);
			((ICFCText)((ICFCElement)clone.Find(a.Id)).Texts[0]).Text = "b";
			Assert.Equal("a", ((ICFCText)a.Texts[0]).Text);
		}
	}
}
