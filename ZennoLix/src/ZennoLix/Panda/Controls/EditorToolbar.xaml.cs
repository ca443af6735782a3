/*
 * Puts a row of editor buttons on a host form and turns each button click into a public event.
 * What each button shows is recomputed as a whole by _update, which runs at construction, on
 * Loaded and after any change to one of the six ...ButtonVisibility dependency properties. It
 * combines each property with whether the matching event has a subscriber at that moment.
 * Subscribing or unsubscribing later does not run _update, so a button keeps its last state until
 * one of those properties changes. The drop-down button raises no event and only opens
 * AddDropDownMenu.
 */
using System.Windows;
using System.Windows.Controls;

namespace ZennoLix.Panda.Controls
{
    /// <summary>
    /// Interaction logic for EditorToolbar.xaml
    /// </summary>
    public partial class EditorToolbar : UserControl
    {
        #region Events

        /// <summary>
        /// Each event is raised with the inner button as sender. A button whose event has no
        /// handler when the toolbar loads stays collapsed whatever its ...ButtonVisibility says,
        /// so a host shows only the buttons it handles.
        /// </summary>
        public event RoutedEventHandler AddClick;
        /// <summary>
        /// Raised the same way as AddClick, each from its own button's click handler.
        /// </summary>
        public event RoutedEventHandler RemoveClick;
        public event RoutedEventHandler OptionClick;
        public event RoutedEventHandler PlayClick;
        public event RoutedEventHandler SearchClick;

        #endregion

        #region AddDropDownMenuItems

        /// <summary>
        /// Items of the menu that the drop-down button next to Add opens. The host fills it and
        /// decides the drop-down button's visibility itself.
        /// </summary>
        public ItemCollection AddDropDownMenuItems
        {
            // This is the live collection of the menu declared in XAML, not a copy, so items added
            // here appear in the menu directly.
            get { return AddDropDownMenu.Items; }
        }

        #endregion

        #region ButtonVisibility Properties

        /// <summary>
        /// Visible shows the button, Disabled shows it greyed out and Collapsed removes it. The
        /// drop-down button starts Collapsed, the others Visible.
        /// </summary>
        public ControlVisibility AddDropDownButtonVisibility
        {
            get { return (ControlVisibility)GetValue(AddDropDownButtonVisibilityProperty); }
            set { SetValue(AddDropDownButtonVisibilityProperty, value); }
        }

        /// <summary>
        /// Every one of these registrations points at ButtonVisibilityChanged, so any change reruns
        /// _update for all six buttons, not only the one whose property changed.
        /// </summary>
        public static readonly DependencyProperty AddDropDownButtonVisibilityProperty =
            DependencyProperty.Register("AddDropDownButtonVisibility", typeof(ZennoLix.Panda.Controls.ControlVisibility), typeof(ZennoLix.Panda.Controls.EditorToolbar), new PropertyMetadata(ZennoLix.Panda.Controls.ControlVisibility.Collapsed, ButtonVisibilityChanged));

        public ControlVisibility AddButtonVisibility
        {
            get { return (ControlVisibility)GetValue(AddButtonVisibilityProperty); }
            set { SetValue(AddButtonVisibilityProperty, value); }
        }

        public static readonly DependencyProperty AddButtonVisibilityProperty =
            DependencyProperty.Register("AddButtonVisibility", typeof(ZennoLix.Panda.Controls.ControlVisibility), typeof(ZennoLix.Panda.Controls.EditorToolbar), new PropertyMetadata(ZennoLix.Panda.Controls.ControlVisibility.Visible, ButtonVisibilityChanged));

        public ControlVisibility RemoveButtonVisibility
        {
            get { return (ControlVisibility)GetValue(RemoveButtonVisibilityProperty); }
            set { SetValue(RemoveButtonVisibilityProperty, value); }
        }

        public static readonly DependencyProperty RemoveButtonVisibilityProperty =
            DependencyProperty.Register("RemoveButtonVisibility", typeof(ZennoLix.Panda.Controls.ControlVisibility), typeof(ZennoLix.Panda.Controls.EditorToolbar), new PropertyMetadata(ZennoLix.Panda.Controls.ControlVisibility.Visible, ButtonVisibilityChanged));

        public ControlVisibility OptionButtonVisibility
        {
            get { return (ControlVisibility)GetValue(OptionButtonVisibilityProperty); }
            set { SetValue(OptionButtonVisibilityProperty, value); }
        }

        public static readonly DependencyProperty OptionButtonVisibilityProperty =
            DependencyProperty.Register("OptionButtonVisibility", typeof(ZennoLix.Panda.Controls.ControlVisibility), typeof(ZennoLix.Panda.Controls.EditorToolbar), new PropertyMetadata(ZennoLix.Panda.Controls.ControlVisibility.Visible, ButtonVisibilityChanged));

        public ControlVisibility PlayButtonVisibility
        {
            get { return (ControlVisibility)GetValue(PlayButtonVisibilityProperty); }
            set { SetValue(PlayButtonVisibilityProperty, value); }
        }

        public static readonly DependencyProperty PlayButtonVisibilityProperty =
            DependencyProperty.Register("PlayButtonVisibility", typeof(ZennoLix.Panda.Controls.ControlVisibility), typeof(ZennoLix.Panda.Controls.EditorToolbar), new PropertyMetadata(ZennoLix.Panda.Controls.ControlVisibility.Visible, ButtonVisibilityChanged));

        public ControlVisibility SearchButtonVisibility
        {
            get { return (ControlVisibility)GetValue(SearchButtonVisibilityProperty); }
            set { SetValue(SearchButtonVisibilityProperty, value); }
        }

        public static readonly DependencyProperty SearchButtonVisibilityProperty =
            DependencyProperty.Register("SearchButtonVisibility", typeof(ZennoLix.Panda.Controls.ControlVisibility), typeof(ZennoLix.Panda.Controls.EditorToolbar), new PropertyMetadata(ZennoLix.Panda.Controls.ControlVisibility.Visible, ButtonVisibilityChanged));

        /// <summary>
        /// Ignores e, because the new values are read back through the properties inside _update.
        /// </summary>
        private static void ButtonVisibilityChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as EditorToolbar)._update();
        }

        #endregion

        /// <summary>
        /// Captions come from application resources when present, else English.
        /// </summary>
        public EditorToolbar()
        {
            // Must come first, because the named elements such as btnAdd are only assigned by it,
            // and the caption lines and _update below use them.
            InitializeComponent();

            // TryFindResource gives null for a missing key, and the as cast also gives null for a
            // resource that is not a string, so either case falls back to the English text.
            string strAdd = System.Windows.Application.Current.TryFindResource("Button.Add") as string;
            string strRemove = System.Windows.Application.Current.TryFindResource("Button.Remove") as string;
            string strOption = System.Windows.Application.Current.TryFindResource("Button.Option") as string;
            // The Play button's caption uses the Button.Preview key, while its event stays
            // PlayClick.
            string strPlay = System.Windows.Application.Current.TryFindResource("Button.Preview") as string;
            string strSearch = System.Windows.Application.Current.TryFindResource("Button.Search") as string;

            if (strAdd == null) strAdd = "Add";
            if (strRemove == null) strRemove = "Remove";
            if (strOption == null) strOption = "Option";
            if (strPlay == null) strPlay = "Preview";
            if (strSearch == null) strSearch = "Search";

            btnAdd.Content = strAdd;
            btnRemove.Content = strRemove;
            btnOption.Content = strOption;
            btnPlay.Content = strPlay;
            btnSearch.Content = strSearch;

            // No handler can be attached yet, so this collapses the five event buttons. With the
            // defaults, AddButtonVisibility Visible and AddClick null still gives Collapsed.
            _update();
        }

        /// <summary>
        /// The host's XAML attaches its handlers before Loaded, so the buttons are shown again here
        /// once it is known which events are handled.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Reruns the same rules now that handlers from the host's markup are attached.
            _update();
        }

        private void _update()
        {
            // handled is true here, so only AddDropDownButtonVisibility decides this button.
            _show(btnAddDropDown, AddDropDownButtonVisibility, true);
            _show(btnAdd, AddButtonVisibility, AddClick != null);
            _show(btnRemove, RemoveButtonVisibility, RemoveClick != null);
            _show(btnOption, OptionButtonVisibility, OptionClick != null);
            _show(btnPlay, PlayButtonVisibility, PlayClick != null);
            _show(btnSearch, SearchButtonVisibility, SearchClick != null);
        }

        /// <summary>
        /// handled false collapses the button whatever the property says. Otherwise Collapsed
        /// collapses it, Disabled shows it with IsEnabled false, and Visible shows it enabled.
        /// </summary>
        private static void _show(Button button, ControlVisibility visibility, bool handled)
        {
            if (!handled || visibility == ControlVisibility.Collapsed)
            {
                button.Visibility = Visibility.Collapsed;
                // Returning early leaves IsEnabled as it was. It is set again whenever the button
                // is next shown.
                return;
            }

            button.Visibility = Visibility.Visible;
            // Visible enables the button. Any other value that gets this far, such as Disabled,
            // disables it.
            button.IsEnabled = visibility == ControlVisibility.Visible;
        }

        /// <summary>
        /// Opens the drop-down menu below its button.
        /// </summary>
        private void btnAddDropDown_Click(object sender, RoutedEventArgs e)
        {
            // The target is set before IsOpen so the menu places itself against the drop-down
            // button when it opens.
            AddDropDownMenu.PlacementTarget = btnAddDropDown;
            AddDropDownMenu.IsOpen = true;
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            // The check keeps a click from throwing when no handler is attached, for example one
            // removed after Loaded while the button stays shown.
            if (AddClick != null)
                AddClick(sender, e);
        }

        private void btnRemove_Click(object sender, RoutedEventArgs e)
        {
            if (RemoveClick != null)
                RemoveClick(sender, e);
        }

        private void btnOption_Click(object sender, RoutedEventArgs e)
        {
            if (OptionClick != null)
                OptionClick(sender, e);
        }

        private void btnPlay_Click(object sender, RoutedEventArgs e)
        {
            if (PlayClick != null)
                PlayClick(sender, e);
        }

        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            // e is the button's own event args, so a host that sets e.Handled marks the button's
            // Click as handled.
            if (SearchClick != null)
                SearchClick(sender, e);
        }
    }
}
