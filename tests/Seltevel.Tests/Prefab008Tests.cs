/*
 * Checks the page loader's IncludePrefab placeholders and the ElementManagement selectors,
 * attributes, hrefs, templates and data on live objects in the shared engine. Card and Placeholder
 * build XML fragments, and Page wraps them in a root carrying an ElementContextBehaviour, loads
 * that as a view and instantiates it, so every selector runs against the root's context. Each test
 * destroys what it built and then runs a frame, since Unity only carries out Object.Destroy at the
 * end of a frame. Tests in the Engine collection never run in parallel with one another.
 */
using System.Threading.Tasks;
using ElementManagement;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Seltevel.Tests
{
    /// <summary>008_Prefab: IncludePrefab placeholders, and the ElementManagement library beside them.</summary>
    [Collection("Engine")]
    public class Prefab008Tests
    {
        /// <summary>
        /// A prefab whose root is an Element with a Text child labelled card, so an include of it
        /// can be matched by SelectFirst and read through GetComponentInChildren&lt;Text&gt;.
        /// </summary>
        const string Card = "<Object data:name=\"Card\"><Component type=\"ElementManagement.Element\"/>"
            + "<Object data:name=\"label\"><Component type=\"UnityEngine.UI.Text\" data:text=\"card\"/></Object></Object>";

        /// <summary>
        /// Builds a slot whose IncludePrefab names a source and a path, plus an id, one added
        /// class, a text attribute and an inner child; the first test checks that each of these
        /// reaches the included object.
        /// </summary>
        static string Placeholder(string source, string path) =>
            "<Object data:name=\"slot\"><Component type=\"Seltevel.IncludePrefab\" data:Source=\"" + source + "\" data:Path=\"" + path + "\" data:m_Id=\"first\">"
            + "<m_AddedClassNames><item value=\"big\"/></m_AddedClassNames><m_Attributes><item data:key=\"text\" data:value=\"hello\"/></m_Attributes></Component>"
            + "<Object data:name=\"inner\"/></Object>";

        /// <summary>
        /// Puts the slots under a page root with an ElementContextBehaviour, loads it against the
        /// engine's asset root and returns a live copy, which the caller must destroy.
        /// </summary>
        static GameObject Page(string slots)
        {
            // TestContent.View turns the fragment into view content that LoadView reads.
            var view = Seltevel.Player.Content.LoadView(TestContent.View("<Object data:name=\"page\"><Component type=\"ElementManagement.ElementContextBehaviour\"/>" + slots + "</Object>"), EngineHost.assetRoot);
            return Object.Instantiate(view);
        }

        [Fact]
        public void IncludePrefab_ReplacesPlaceholdersWithThePrefabAndItsIdClassesAttributesAndChildren()
        {
            // Registers two include targets; Includes/Missing gets no file, so one placeholder has
            // nothing to load.
            TestContent.Folder(("Includes/Card.xml", TestContent.View(Card)), ("Includes/Plain.xml", TestContent.View("<Object data:name=\"Plain\"/>")));
            // Four slots: Card through both sources, a path with no file behind it, and Plain, a
            // prefab with no Element on its root.
            var page = Page(Placeholder("Resources", "Includes/Card") + Placeholder("Addressables", "Includes/Card") + Placeholder("Resources", "Includes/Missing")
                + Placeholder("Resources", "Includes/Plain"));
            var context = page.GetComponent<ElementContextBehaviour>().Context;

            // Checked before any frame runs, so the match comes from an include finished during
            // loading; every placeholder carries the same id and class, and SelectFirst returns
            // the first match.
            var first = context.SelectFirst("#first.big");
            Assert.NotNull(first);
            // The placeholder's text attribute replaced the Card label's own text, card.
            Assert.Equal("hello", first.GetComponentInChildren<Text>().text);
            // The placeholder's inner child is carried over to the included object.
            Assert.NotNull(first.transform.Find("inner"));
            // Two frames give the Addressables include time to finish, after which both Card
            // copies are in place.
            EngineHost.Frames(2);
            // Two, not three: the path with no file adds no Card, and Plain's copy has a different
            // name.
            Assert.Equal(2, context.Select("Card(Clone)").Count);
            var slots = page.GetComponentsInChildren<Seltevel.IncludePrefab>(true);
            // The true argument also counts inactive objects, so no IncludePrefab is left anywhere
            // on the page.
            Assert.Empty(slots);
            // The slot whose path had no file keeps its object and its name.
            Assert.NotNull(page.transform.Find("slot"));
            // Plain has no Element on it, yet its copy still receives the placeholder's inner
            // child.
            Assert.NotNull(page.transform.Find("Plain(Clone)/inner"));
            Object.Destroy(page);
            EngineHost.Frame();
        }

        [Fact]
        public void IncludeAllElements_EachPageSeesItsOwnIncludesEnd_WhenASecondPageIncludesMeanwhile()
        {
            TestContent.Folder(("Includes/Later.xml", TestContent.View(Card)));
            var first = Page(Placeholder("Addressables", "Includes/Later")).GetComponent<ElementContextBehaviour>();
            // The first page starts its includes, and the second page starts its own before those
            // have finished.
            first.IncludeAllElements();
            var second = Page(Placeholder("Addressables", "Includes/Later")).GetComponent<ElementContextBehaviour>();
            second.IncludeAllElements();
            // Still true after the second page started, so one page starting does not change
            // another page's flag.
            Assert.True(first.IsIncluding);
            EngineHost.Frames(2);
            // After two frames neither page is including: each has tracked the end of its own
            // includes.
            Assert.False(first.IsIncluding || second.IsIncluding);
            Object.Destroy(first.gameObject);
            Object.Destroy(second.gameObject);
            EngineHost.Frame();
        }

        /// <summary>
        /// The target of the href call below; it records the element's id followed by the number.
        /// </summary>
        public class Owner : MonoBehaviour
        {
            public string got;
            /// <summary>
            /// For the element with id a and the number 7 this gives a7.
            /// </summary>
            public void Pick(Element e, int n) => got = e.Id + n;
        }

        [Fact]
        public void Elements_SelectByIdClassAndTagThroughDescendants_AndRunTheirHrefs()
        {
            // root carries the context that every Select below runs in, and the Owner whose Pick
            // the href names.
            var root = new GameObject("root", typeof(Owner), typeof(ElementContextBehaviour));
            // Makes a UI object with Text, Button and Element under the parent, then gives it the
            // id and the classes.
            Element Add(string name, Transform parent, string id = null, params string[] classes)
            {
                var go = new GameObject(name, typeof(RectTransform), typeof(Text), typeof(Button), typeof(Element));
                go.transform.SetParent(parent);
                var e = go.GetComponent<Element>();
                e.Id = id;
                foreach (var c in classes) e.AddClassName(c);
                return e;
            }
            var list = Add("list", root.transform, "list", "box");
            var a = Add("btn", list.transform, "a", "item", "1");
            var b = Add("btn", list.transform, "b", "item");
            var other = Add("btn", root.transform, "c", "item");
            // b is deactivated, yet every selection below still returns it.
            b.gameObject.SetActive(false);
            var context = root.GetComponent<ElementContextBehaviour>().Context;

            // Descendant selector: objects named btn somewhere under .box; other sits directly
            // under root, so it is left out.
            Assert.Equal(new[] { a, b }, context.Select(".box btn"));
            // .item.1 needs both classes on one element, and only a has the class 1.
            Assert.Equal(new[] { a }, context.Select("#list .item.1"));
            Assert.Equal(new[] { a, b, other }, context.Select(".item"));
            // Select on an element searches only that element's descendants.
            Assert.Equal(new[] { a, b }, list.Select("btn"));
            // The generic SelectFirst returns the component of that type on the matching element.
            Assert.Same(a.GetComponent<Text>(), context.SelectFirst<Text>("#a"));

            // SetAttribute on a selection sets every element in it, the inactive b included.
            context.Select("#list btn").SetAttribute("text", "go");
            Assert.Equal("go", b.GetComponent<Text>().text);
            // An #RRGGBBAA string: FF gives red 255 and 80 hex gives alpha 128.
            a.SetAttribute("color", "#FF000080");
            Assert.Equal(new Color32(255, 0, 0, 128), (Color32)a.GetComponent<Text>().color);
            // An unset attribute reads as null through GetAttributeOrNull, while GetAttribute
            // throws KeyNotFoundException.
            Assert.Null(a.GetAttributeOrNull("href"));
            Assert.Throws<System.Collections.Generic.KeyNotFoundException>(() => a.GetAttribute("href"));

            // An href written as a call: tapping a runs Pick with the element and 7, giving a7.
            a.SetAttribute("href", "Pick(this, 7)");
            Assert.True(EngineHost.Tap(a.gameObject));
            Assert.Equal("a7", root.GetComponent<Owner>().got);

            string went = null;
            // onNavigate is static, so it is set back to null further down.
            Element.onNavigate = uri => { went = uri; return Task.CompletedTask; };
            // An href written as a path is passed to onNavigate instead of being called.
            other.SetAttribute("href", "/Pages/Next?x=1");
            // While the Button is not interactable, a tap reaches no navigation.
            other.GetComponent<Button>().interactable = false;
            EngineHost.Tap(other.gameObject);
            Assert.Null(went);
            other.GetComponent<Button>().interactable = true;
            EngineHost.Tap(other.gameObject);
            Assert.Equal("/Pages/Next?x=1", went);
            Element.onNavigate = null;

            // MakeTemplate deactivates a; Clone gives an active copy under list that keeps the
            // name btn with no (Clone) suffix and sits at list's child index 1.
            a.MakeTemplate(root.transform);
            Assert.False(a.gameObject.activeSelf);
            var copy = (Element)a.Clone(list);
            Assert.Equal("btn", copy.name);
            Assert.True(copy.gameObject.activeSelf);
            Assert.Same(list, copy.Parent);
            Assert.Same(copy, list.GetChild(1));
            // The data stores a selection, and GetDataElem reads back its element, other (#c).
            copy.SetData("mark", context.Select("#c"));
            Assert.Same(other, copy.GetDataElem("mark"));

            Object.Destroy(root);
            EngineHost.Frame();
        }
    }
}
