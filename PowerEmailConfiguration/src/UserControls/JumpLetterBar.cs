/*
 * A templated control that fills the template part named "grid" with one hyperlink button per
 * letter, each in its own column and styled with LettersStyle. A click raises OnJumpSelected with
 * the clicked button's letter. Buttons are built only in OnApplyTemplate, and only when the
 * template has that part, so without it the event never fires.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace TelriNia.Prirator.CRM.UserControls
{
    public class JumpLetterBar : Control
    {
        public JumpLetterBar() {
            this.DefaultStyleKey = typeof(JumpLetterBar);
            this.Loaded += new RoutedEventHandler(JumpLetterBar_Loaded);
        }

        private Grid grid;
        public static readonly DependencyProperty LettersStyleProperty = DependencyProperty.Register("LettersStyle", typeof(Style), typeof(JumpLetterBar), new PropertyMetadata(null));
        public Style LettersStyle {
            get { return (Style)GetValue(LettersStyleProperty); }
            set { SetValue(LettersStyleProperty, value); }
        }

        /// <summary>
        /// Array order sets column order: the entry at index i goes into column i, so the 26
        /// entries give 26 columns with "A" leftmost.
        /// </summary>
        private string[] letters = { "A", "B", "C", "D", "E", "F", "G", "H", "I", "J", "K", "L", "M", "N", "O", "P", "Q", "R",  "S", "T", "U", "V", "W", "X", "Y", "Z" };
        
        public delegate void OnJumpSelectedDelegate(string jumpedTo);
        public event OnJumpSelectedDelegate OnJumpSelected;

        private void JumpLetterBar_Loaded(object sender, RoutedEventArgs e) {
        }

        /// <summary>
        /// Every letter button shares this handler; the sender's Content is its letter, so clicking
        /// "C" passes "C". With no subscriber nothing happens.
        /// </summary>
        void hb_Click(object sender, RoutedEventArgs e) {
            HyperlinkButton hb = (HyperlinkButton)sender;
            if(this.OnJumpSelected != null) this.OnJumpSelected(hb.Content.ToString());
        }

        public override void OnApplyTemplate() {
            base.OnApplyTemplate();
            if (this.GetTemplateChild("grid") != null) {
                grid = this.GetTemplateChild("grid") as Grid;
                for (int i = 0; i < letters.Length; i++) {
                    grid.ColumnDefinitions.Add(new ColumnDefinition());
                    HyperlinkButton hb = new HyperlinkButton();
                    hb.Content = letters[i];
                    // LettersStyle is read only here and has no change callback, so setting it
                    // after the template is applied leaves existing buttons unchanged.
                    hb.Style = this.LettersStyle;
                    Grid.SetColumn(hb, i);
                    hb.Click += new RoutedEventHandler(hb_Click);
                    grid.Children.Add(hb);
                }
            }
        }
    }
}
