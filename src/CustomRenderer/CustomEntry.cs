/*
 * Entry control that rejects any edit introducing a restricted character by restoring the previous
 * text, and exposes a bindable focus colour.
 */
using System;
using System.Linq;
using Xamarin.Forms;

namespace CustomRenderer
{
    public class CustomEntry : Entry
    {
        private const string RestrictedCharacters = "'()[]{}\\%*‘`;$£&#^~|!?+=<>\"";
        public CustomEntry()
        {
            this.TextChanged += OnTextChanged;
        }

        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            if(!String.IsNullOrWhiteSpace(e.NewTextValue))
            {
                // The text is valid only if none of its characters appears in
                // RestrictedCharacters. For example, "ab" followed by "ab;" reverts to "ab".
                bool isValid = e.NewTextValue.ToCharArray().All(x => RestrictedCharacters.Contains(x) == false);
                // Assigning Text raises TextChanged again with the restored value. Empty or
                // whitespace-only text skips the check.
                Text = isValid ? e.NewTextValue : e.OldTextValue;
            }
        }

        public Color FocusedColor
        {
            get { return (Color)GetValue(FocusedColorProperty); }
            set { SetValue(FocusedColorProperty, value); }
        }


        /// <summary>
        /// The default is Color.Default, and the binding is one-way.
        /// </summary>
        public static readonly BindableProperty FocusedColorProperty =
        BindableProperty.Create("FocusedColor", typeof(Color), typeof(CustomEntry), Color.Default, BindingMode.OneWay);
    }
}
