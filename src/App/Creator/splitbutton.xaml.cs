/*
 * A user control with a main button that raises this control's Click event and an arrow that
 * toggles the main button's context menu below it. The inner button and text block are found in
 * the control template on Loaded, so Text must be set before the control loads, and the arrow has
 * no button to work with until that lookup has run.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;
namespace JPK.App.Creator
{
    /// <summary>
    /// Logika interakcji dla klasy SplitButton.xaml
    /// </summary>
    public partial class SplitButton : UserControl
    {
        /// <summary>
        /// Backs MenuItemsSource, which is exposed as a plain Collection so callers can add items
        /// but cannot replace it; the arrow opens the menu only when it holds at least one item.
        /// </summary>
        private ObservableCollection<object> menuItemsSource = new ObservableCollection<object>();
        public SplitButton()
        {
            InitializeComponent();
        }

        public Collection<object> MenuItemsSource
        {
            get { return this.menuItemsSource; }
        }

        public event RoutedEventHandler Click;

        private Button button;
        private string text;

        public string Text
        {
            get
            {
                return this.text;
            }
            set
            {
                this.text = value;
            }
        }
        /// <summary>
        /// Re-raises the inner button's click with this control as sender, reusing the original
        /// event args.
        /// </summary>
        private void onButtonClick(object sender, RoutedEventArgs e)
        {
            if (this.Click != null)
            {
                this.Click(this, e);
            }
        }
        private void OnArrowClick(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.ContextMenu menu = ContextMenuService.GetContextMenu(this.button);

            if (this.menuItemsSource.Count > 0 && menu != null)
            {
                // Each arrow click flips the open state and anchors the menu below the main
                // button.
                menu.IsOpen = !menu.IsOpen;
                menu.PlacementTarget = this.button;
                menu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;

                // Marked handled so the arrow click is not processed further along the route.
                e.Handled = true;
            }
        }

        private void SplitButton_OnLoaded(Object sender, RoutedEventArgs e)
        {
            try
            {
                // Text is copied into the template only here, so later changes to Text are not
                // shown; any exception from the lookup is caught and ignored.
                this.button = this.Template.FindName("mainButton", this) as Button;

                (this.Template.FindName("Content_TextBlock", this) as TextBlock).Text = this.text;
            }
            catch (Exception)
            {
            }
        }

    }
}
