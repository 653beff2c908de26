/*
 * Hosts a sequence of wizard pages in a Frame and drives the Back, Next and Close buttons from
 * whichever page is current. Callers fill Pages before the control loads, and OnLoaded turns that
 * list into a stack and shows the first page. Next replays the frame's forward history if there is
 * any, otherwise it pops the next unshown page, and in both cases only when the current navigation
 * service allows it. After each navigation the page, or its DataContext, may supply a navigation
 * service that gates and captions Next and can request a forward move, plus a caption provider for
 * the header texts.
 */
using ProjectCloneWizard.Wizard;
using Welletec.Pilot.Theme.Controls.Windows.Tools;
using Welletec.Pilot.Theme.Tools;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace ProjectCloneWizard
{
    public partial class WizardControl
    {
        /// <summary>
        /// Caption of Next as set in XAML, restored before each page may supply its own.
        /// </summary>
        private readonly string _nextButtonDefaultCaption;
        private IWizardNavigationService _navService;
        /// <summary>
        /// Holds only pages not yet shown. Visited pages live in the Frame's journal, so Back never
        /// returns pages to this stack.
        /// </summary>
        private readonly Stack<Page> _pages = new Stack<Page>();
        private readonly List<Page> _pagesList = new List<Page>();

        public WizardControl()
        {
            InitializeComponent();
            Loaded += OnLoaded;
            Frame.Navigated += NavigationServiceOnNavigated;
            _nextButtonDefaultCaption = NextButton.Content.ToString();
        }

        /// <summary>
        /// Runs after every frame navigation, including Back and forward moves through the journal.
        /// </summary>
        private void NavigationServiceOnNavigated(object sender, NavigationEventArgs e)
        {
            // The page left behind stops driving the buttons and the navigation.
            if (_navService != null)
            {
                _navService.UpdateState -= NavServiceOnUpdateState;
                _navService.NavigateNext -= NavServiceOnNavigateNext;
            }
            _navService = GetNavigationService();
            BackButton.IsEnabled = Frame.CanGoBack;
            if (_navService != null)
            {
                // A page's navigation service overrides the frame journal in deciding whether Back
                // is enabled.
                BackButton.IsEnabled = _navService.CanGoBack();
            }
            UpdateTitle();
            UpdateNextButton();
            UpdateDefaultButton();

            if (_navService != null)
            {
                // Only the current page is subscribed; its handlers go when the next navigation
                // leaves it.
                _navService.UpdateState += NavServiceOnUpdateState;
                _navService.NavigateNext += NavServiceOnNavigateNext;
            }

            if (Frame.BackStack == null)
                return;
            // Once no unshown pages remain, Next follows the forward history and the current page
            // is treated as the last: Close reads "Готово" and Back and Next are hidden.
            if (_pages.Count == 0)
            {
                NextButton.IsEnabled = Frame.CanGoForward;
            }
            if (_pages.Count != 0)
                return;

            CloseButton.Content = "Готово";
            BackButton.Visibility = Visibility.Collapsed;
            NextButton.Visibility = Visibility.Collapsed;
            UpdateDefaultButton();
        }

        private void UpdateDefaultButton()
        {
            NextButton.IsDefault = true;
            // Next is always marked default, and Close is marked default as well when Next is
            // disabled or not visible.
            CloseButton.IsDefault = !NextButton.IsEnabled || !NextButton.IsVisible;
        }

        private void UpdateNextButton()
        {
            NextButton.Content = _nextButtonDefaultCaption;
            var nextButtonCaption = _navService?.NextButtonCaption();
            if (!string.IsNullOrEmpty(nextButtonCaption))
            {
                NextButton.Content = nextButtonCaption;
            }
        }

        private void NavServiceOnUpdateState(object sender, EventArgs eventArgs)
        {
            if (_navService != null)
            {
                NextButton.IsEnabled = _navService.CanGoNext();
            }
            UpdateDefaultButton();
        }

        private void NavServiceOnNavigateNext(object sender, EventArgs eventArgs)
        {
            GoForward();
        }

        private void UpdateTitle()
        {
            TitleTextBlock.Text = null;
            TemplateTextBlock.Text = null;
            var captionProvider = GetCaptionProvider();
            if (captionProvider == null)
                return;

            TitleTextBlock.Text = captionProvider.GetTitle();
            TemplateTextBlock.Text = captionProvider.GetTemplateName();
        }

        private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            // Reversing before pushing leaves the first page on top: [A, B, C] becomes [C, B, A],
            // so A pops first and is shown, then B. The reversal happens in place, so Pages reads
            // reversed afterwards.
            _pagesList.Reverse();
            foreach (var page in _pagesList)
            {
                _pages.Push(page);
            }
            if (_pages.Any())
            {
                Frame.Content = _pages.Pop();
            }
        }

        public List<Page> Pages { get => _pagesList; }

        private void Back_OnClick(object sender, RoutedEventArgs e)
        {
            // Next is re-enabled unconditionally, and the page returned to can change that only by
            // raising UpdateState.
            NextButton.IsEnabled = true;
            if (Frame.CanGoBack)
                Frame.GoBack();
        }

        private void NextButton_OnClick(object sender, RoutedEventArgs e)
        {
            GoForward();
        }

        private void GoForward()
        {
            if (!CanGoNext())
                return;

            // Forward history is replayed before new pages are popped, so pages left by Back are
            // revisited first. With neither forward history nor unshown pages, nothing happens.
            if (Frame.CanGoForward)
            {
                Frame.GoForward();
                return;
            }
            if (_pages.Count == 0)
                return;
            var nextPage = _pages.Pop();
            Frame.Navigate(nextPage);
        }

        private bool CanGoNext()
        {
            return _navService == null || _navService.CanGoNext();
        }

        private IWizardNavigationService GetNavigationService()
        {
            var page = (Page)Frame.Content;
            // The page itself is checked before its DataContext.
            return page as IWizardNavigationService ?? (page.DataContext as IWizardNavigationService);
        }

        private IWizardCaptionProvider GetCaptionProvider()
        {
            var page = (Page)Frame.Content;
            return page as IWizardCaptionProvider ?? (page.DataContext as IWizardCaptionProvider);
        }

        private void CancelButton_OnClick(object sender, RoutedEventArgs e)
        {
            GetNavigationService()?.Cancel();
            // The result is true only when Close shows "Готово", which happens once the last page
            // has been reached.
            var isCompleted = (string)CloseButton.Content == "Готово";
            LayoutHelper.FindParent<Window>(this).CloseWithResult(isCompleted);
        }
    }
}
