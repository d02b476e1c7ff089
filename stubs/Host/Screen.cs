// The Host's text screen: the shown page as lines, and the elements that commands act on, found by name or text.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using Stubs;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Host
{
    internal static class Screen
    {
        private static Application App => Application.Current;

        /// <summary>The shown root: the top modal, else the main page.</summary>
        private static Page Root => App.MainPage.Navigation.ModalStack.LastOrDefault() ?? App.MainPage;

        /// <summary>The root and the current pages inside it (navigation top, current tab), outermost first.</summary>
        private static IEnumerable<Page> Chain()
        {
            for (var page = Root; page != null; page = (page as IPageContainer<Page>)?.CurrentPage)
            {
                yield return page;
            }
        }

        private static Page Top => Chain().Last();

        public static string Render()
        {
            var top = Top;
            var names = Names(top);
            var text = new StringBuilder();
            text.AppendLine($"=== {top.Title} ({top.GetType().Name})");
            foreach (var tabs in Chain().OfType<TabbedPage>())
            {
                text.AppendLine("tabs: " + string.Join(" ", tabs.Children.Select(c => c == tabs.CurrentPage ? $"[{c.Title}]" : c.Title)));
            }
            var toolbar = Chain().SelectMany(p => p.ToolbarItems).ToList();
            if (toolbar.Count > 0)
            {
                text.AppendLine("toolbar: " + string.Join(" ", toolbar.Select(t => $"[{t.Text}]")));
            }
            Print(top, names, text);
            return text.ToString();
        }

        private static void Print(Element element, Dictionary<Element, string> names, StringBuilder text)
        {
            if (element is VisualElement visual && !visual.IsVisible)
            {
                return;
            }
            var line = Line(element, names);
            if (line != null)
            {
                text.AppendLine(line);
            }
            if (element is ListView || element is CollectionView)
            {
                var rows = Children(element).ToList();
                var selected = (element as ListView)?.SelectedItem ?? (element as CollectionView)?.SelectedItem;
                for (var i = 0; i < rows.Count; i++)
                {
                    var values = Walk(rows[i]).Select(Describe).Where(d => d.Kind != null && d.Value != "").Select(d => d.Value);
                    var mark = selected != null && Equals(rows[i].BindingContext, selected) ? " (selected)" : "";
                    text.AppendLine($"  row {i}{mark}: {string.Join(" | ", values)}");
                }
                return;
            }
            foreach (var child in Children(element))
            {
                Print(child, names, text);
            }
        }

        private static string Line(Element element, Dictionary<Element, string> names)
        {
            var (kind, value) = Describe(element);
            if (kind == null)
            {
                return null;
            }
            var name = Name(element, names);
            var line = kind + (name != null ? " " + name : "") + (value != "" ? ": " + value : "");
            if (kind != "tappable" && Tapper(element, false) != null)
            {
                line += " (tap)";
            }
            return element is VisualElement visual && !visual.IsEnabled ? line + " (disabled)" : line;
        }

        /// <summary>What an element shows; Kind is null for the ones not printed (layouts, images...).</summary>
        private static (string Kind, string Value) Describe(Element element)
        {
            switch (element)
            {
                case Label label:
                    return ("label", label.FormattedText?.ToString() ?? label.Text ?? "");
                case Button button:
                    return ("button", $"[{button.Text}]");
                case ImageButton:
                    return ("button", "[image]");
                case Entry entry:
                    // Password entries are printed in clear, marked (password).
                    return ("entry", $"\"{entry.Text}\"" + (entry.IsPassword ? " (password)" : "")
                        + (string.IsNullOrEmpty(entry.Text) && !string.IsNullOrEmpty(entry.Placeholder) ? $" ({entry.Placeholder})" : ""));
                case Editor editor:
                    return ("editor", $"\"{editor.Text}\"");
                case SearchBar search:
                    return ("search", $"\"{search.Text}\"");
                case Picker picker:
                    var selected = picker.SelectedIndex >= 0 && picker.SelectedIndex < picker.Items.Count ? picker.Items[picker.SelectedIndex] : "(none)";
                    return ("picker", selected + " {" + string.Join(" | ", picker.Items) + "}");
                case CheckBox check:
                    return ("checkbox", check.IsChecked ? "on" : "off");
                case Switch toggle:
                    return ("switch", toggle.IsToggled ? "on" : "off");
                case RadioButton radio:
                    return ("radio", (radio.IsChecked ? "on " : "off ") + radio.Content);
                case DatePicker date:
                    return ("date", date.Date.ToString("yyyy-MM-dd"));
                case TimePicker time:
                    return ("time", time.Time.ToString(@"hh\:mm"));
                case TextCell cell:
                    return ("text", cell.Text + (string.IsNullOrEmpty(cell.Detail) ? "" : " | " + cell.Detail));
                case ActivityIndicator busy when busy.IsRunning:
                    return ("busy", "");
                case ListView list:
                    return ("list", "");
                case CollectionView list:
                    return ("list", "");
                case View view when Tapper(view, false) != null:
                    return ("tappable", "");
                default:
                    return (null, null);
            }
        }

        private static IEnumerable<Element> Children(Element element)
        {
            switch (element)
            {
                case ListView list when !list.IsGroupingEnabled:
                    return list.TemplatedItems;
                case CollectionView list when list.ItemsSource != null && list.ItemTemplate != null:
                    return list.ItemsSource.Cast<object>().Select(item =>
                    {
                        var template = list.ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, list) : list.ItemTemplate;
                        var row = (Element)template.CreateContent();
                        row.BindingContext = item;
                        row.Parent = list;
                        return row;
                    });
                default:
                    return element.LogicalChildren;
            }
        }

        /// <summary>The visible elements under the element, rows included, in screen order.</summary>
        private static IEnumerable<Element> Walk(Element element)
        {
            if (element is VisualElement visual && !visual.IsVisible)
            {
                yield break;
            }
            yield return element;
            foreach (var child in Children(element).ToList())
            {
                foreach (var inner in Walk(child))
                {
                    yield return inner;
                }
            }
        }

        /// <summary>The x:Name of each element the XAML generator keeps in a field of the page or of an app view.</summary>
        private static Dictionary<Element, string> Names(Page top)
        {
            var names = new Dictionary<Element, string>();
            foreach (var owner in Walk(top).Where(e => e.GetType().Assembly != typeof(Element).Assembly))
            {
                for (var type = owner.GetType(); type.Assembly != typeof(Element).Assembly; type = type.BaseType)
                {
                    foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly))
                    {
                        if (typeof(Element).IsAssignableFrom(field.FieldType) && field.GetValue(owner) is Element named)
                        {
                            names.TryAdd(named, field.Name);
                        }
                    }
                }
            }
            return names;
        }

        private static string Name(Element element, Dictionary<Element, string> names) =>
            names.TryGetValue(element, out var name) ? name : element.StyleId;

        private static string Text(Element element) => element switch
        {
            Button button => button.Text,
            Label label => label.FormattedText?.ToString() ?? label.Text,
            ToolbarItem item => item.Text,
            TextCell cell => cell.Text,
            RadioButton radio => radio.Content?.ToString(),
            _ => null
        };

        /// <summary>The element named so (x:Name, in a row template too, then StyleId), else the one showing that text.</summary>
        public static Element Find(string key)
        {
            var top = Top;
            var names = Names(top);
            var all = Walk(top).Concat(Chain().SelectMany(p => p.ToolbarItems)).ToList();
            return all.FirstOrDefault(e => names.TryGetValue(e, out var name) && name == key)
                ?? all.Select(e => NameScope.GetNameScope(e)?.FindByName(key)).OfType<Element>().FirstOrDefault(all.Contains)
                ?? all.FirstOrDefault(e => e.StyleId == key)
                ?? all.FirstOrDefault(e => Text(e) == key);
        }

        /// <summary>The tap gesture of the element or, if asked, of the nearest ancestor that has one.</summary>
        private static (TapGestureRecognizer Gesture, View View)? Tapper(Element element, bool ancestors)
        {
            for (var e = element; e != null; e = ancestors ? e.Parent : null)
            {
                if (e is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault() is TapGestureRecognizer tap)
                {
                    return (tap, view);
                }
            }
            return null;
        }

        public static void Tap(string key)
        {
            var element = Find(key);
            if (element is VisualElement visual && !visual.IsEnabled)
            {
                HostLink.Print("Disabled " + key);
            }
            else if (element is Button button)
            {
                ((IButtonController)button).SendClicked();
            }
            else if (element is ImageButton image)
            {
                image.SendClicked();
            }
            else if (element is ToolbarItem item)
            {
                ((IMenuItemController)item).Activate();
            }
            else if (element is RadioButton radio)
            {
                radio.IsChecked = true;
            }
            else if (element is InputView input)
            {
                // A finger on an entry focuses it, which raises its Focused event.
                Focus(input, false);
                Focus(input, true);
            }
            else if (element != null && Tapper(element, true) is var (gesture, view))
            {
                // SendTapped fires the first tap gesture found, whatever its NumberOfTapsRequired,
                // so a gesture set for a double tap fires on one tap here, unlike on the phone.
                gesture.SendTapped(view);
            }
            else
            {
                HostLink.Print(element == null ? "No element " + key : "Nothing to tap on " + key);
            }
        }

        /// <summary>Sets IsFocused as a renderer does, which raises Focused or Unfocused.</summary>
        public static void Focus(VisualElement element, bool on)
        {
            var focused = (BindablePropertyKey)typeof(VisualElement).GetField("IsFocusedPropertyKey", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            ((IVisualElementController)element).SetValueFromRenderer(focused, on);
        }

        /// <summary>
        /// Check sets the value even on a disabled control, which takes no touch on the phone; Tap,
        /// by contrast, refuses disabled elements.
        /// </summary>
        public static void Check(string name, bool on)
        {
            switch (Find(name))
            {
                case CheckBox check:
                    check.IsChecked = on;
                    break;
                case Switch toggle:
                    toggle.IsToggled = on;
                    break;
                case RadioButton radio:
                    radio.IsChecked = on;
                    break;
                default:
                    HostLink.Print("No element " + name);
                    break;
            }
        }

        /// <summary>Taps row N (from 0) of a list, as a finger would: it selects the row's item.</summary>
        public static void Row(string name, int index)
        {
            switch (Find(name))
            {
                // IsEnabled is not checked, so a disabled list still takes the row tap, unlike on
                // the phone.
                case ListView list when index >= 0 && index < list.TemplatedItems.Count:
                    list.NotifyRowTapped(index, list.TemplatedItems[index]);
                    break;
                // The item is selected whatever the list's SelectionMode, while on the phone a tap
                // selects nothing in a CollectionView whose SelectionMode is None, its default.
                case CollectionView list when list.ItemsSource?.Cast<object>().ElementAtOrDefault(index) is object item:
                    list.SelectedItem = item;
                    break;
                default:
                    HostLink.Print($"No row {index} in {name}");
                    break;
            }
        }

        public static void Tab(string key)
        {
            var tabs = Chain().OfType<TabbedPage>().LastOrDefault();
            var page = tabs == null ? null
                : int.TryParse(key, out var n) ? tabs.Children.ElementAtOrDefault(n) : tabs.Children.FirstOrDefault(c => c.Title == key);
            if (page == null)
            {
                HostLink.Print("No tab " + key);
                return;
            }
            tabs.CurrentPage = page;
        }

        /// <summary>The back key: the shown root page handles it, else the top modal or navigation page is popped.</summary>
        public static void Back()
        {
            if (Root.SendBackButtonPressed())
            {
                return;
            }
            var navigation = App.MainPage.Navigation;
            if (navigation.ModalStack.Count > 0)
            {
                navigation.PopModalAsync();
            }
            else if (navigation.NavigationStack.Count > 1)
            {
                navigation.PopAsync();
            }
            else
            {
                HostLink.Print("Back: nothing to go back to");
            }
        }
    }
}
