/*
 * Hosts a documentation browser that pairs a book selector and chapter tree (or a full-text search
 * result list) with an embedded web browser. When licensed, construction loads the book list from
 * the application's base folder, wires up the search worker and opens the start page. Selecting a
 * tree node or search hit calls LoadKapitel, which either renders generated HTML or navigates to
 * the chapter's source. Navigation events feed back into the tree selection, reapply the shared
 * zoom level and move keyboard focus into the page. Routed commands drive back/forward,
 * previous/next/parent chapter, zoom and search. Their CanExecute handlers gate the matching
 * Executed handlers.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Navigation;
using Dortetia.Theorie.Loader;
using Dortetia.Theorie.Search;
using Dortetia.Theorie.ViewModel;
using Dortetia.Theorie.XmlTemplate;

namespace Dortetia.Theorie.Controls
{
    public partial class TheorieBrowser
    {
        /// <summary>
        /// Upper bound on the recent-search list, applied each time a word is added. Lowering it
        /// only trims the list on the next search.
        /// </summary>
        public static int MAX_LastSearchWordsCount = 10;
        /// <summary>
        /// Marker value that identifies the synthetic full-text search entry in the book combo, as
        /// opposed to a real book.
        /// </summary>
        public const string SearchValue = "SEARCH";
        /// <summary>
        /// Most recent search terms, newest first and without duplicates. It stays null until
        /// InitByLicencing runs.
        /// </summary>
        public ObservableCollection<string> LastSearchWordList { get; private set; }
        /// <summary>
        /// Must be true before the control is constructed, or the constructor never calls
        /// InitByLicencing.
        /// </summary>
        public static Boolean IsLicenced { get; set; }

        /// <summary>
        /// Both file names are resolved against GetTheorieBasePath, not the working directory.
        /// </summary>
        public const string StartFile = "StartPage.html";
        public const string TheorielistenFile = "theorieliste.xml";
        /// <summary>
        /// Collection that receives search hits as the worker reports them. Search_Executed clears
        /// it and rebinds it to the result list.
        /// </summary>
        private ObservableCollection<KapitelViewModel> m_searchResultCollection = new ObservableCollection<KapitelViewModel>();

        private SearchWorker m_searchWorker;

        /// <summary>
        /// Defaults to true. The change callback runs only when the value actually changes, so the
        /// default itself causes no call to MakeKapitelTreePanelVisible.
        /// </summary>
        public static readonly DependencyProperty IsKapitelTreePanelVisibleProperty =
            DependencyProperty.Register("IsKapitelTreePanelVisible", typeof(bool), typeof(TheorieBrowser),
                new UIPropertyMetadata(true, OnKapitelTreePanelVisiblePropertyChanged));

        public bool IsKapitelTreePanelVisible
        {
            get { return (bool)GetValue(IsKapitelTreePanelVisibleProperty); }
            set { SetValue(IsKapitelTreePanelVisibleProperty, value); }
        }

        /// <summary>
        /// Forwards the new value to the instance, which shows or hides the splitter and tree
        /// together.
        /// </summary>
        private static void OnKapitelTreePanelVisiblePropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            var browser = source as TheorieBrowser;
            if (browser != null)
                browser.MakeKapitelTreePanelVisible((bool)e.NewValue);
        }

        /// <summary>
        /// Defaults to true. It toggles the navigation button bar through MakeButtonLeisteVisible,
        /// but only when the value changes.
        /// </summary>
        public static readonly DependencyProperty IsNavButtonPanelVisibleProperty =
            DependencyProperty.Register("IsNavButtonPanelVisible", typeof(bool), typeof(TheorieBrowser),
                new UIPropertyMetadata(true, OnNavButtonPanelVisiblePropertyChanged));

        public bool IsNavButtonPanelVisible
        {
            get { return (bool)GetValue(IsNavButtonPanelVisibleProperty); }
            set { SetValue(IsNavButtonPanelVisibleProperty, value); }
        }

        private static void OnNavButtonPanelVisiblePropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            var browser = source as TheorieBrowser;
            if (browser != null)
                browser.MakeButtonLeisteVisible((bool)e.NewValue);
        }


        /// <summary>
        /// True while a search is running. Search_CanExecute reads it to block a second search, and
        /// the SearchCompleted handler resets it.
        /// </summary>
        public static readonly DependencyProperty IsSearchingProperty =
            DependencyProperty.Register("IsSearching", typeof(bool), typeof(TheorieBrowser), new UIPropertyMetadata(false));

        public bool IsSearching
        {
            get { return (bool)GetValue(IsSearchingProperty); }
            private set { SetValue(IsSearchingProperty, value); }
        }

        /// <summary>
        /// When IsLicenced is false, nothing is initialized: InitializeComponent is not called, so
        /// named controls and LastSearchWordList stay null. Any exception during setup is shown in
        /// a message box instead of propagating.
        /// </summary>
        public TheorieBrowser()
        {
            try
            {
                LicenseUsageMode mode = LicenseManager.UsageMode;
                if (IsLicenced)
                {
                    this.InitByLicencing();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
        }

        /// <summary>
        /// The order matters here. The search worker must exist before LoadBooklist, because
        /// LoadBooklist calls SetSearchRoot on it. ShowFile must come after LoadBooklist, because
        /// it looks for a matching chapter in the combo's ItemsSource.
        /// </summary>
        public void InitByLicencing()
        {
            this.InitializeComponent();

            LastSearchWordList = new ObservableCollection<string>();
            cbSearchWordList.ItemsSource = LastSearchWordList;

            m_searchWorker = new SearchWorker();
            m_searchWorker.NewSearchResult += new EventHandler<NewSearchResultEventArgs>(m_searchWorker_NewSearchResult);
            m_searchWorker.SearchCompleted += new EventHandler<SearchCompletedEventArgs>(m_searchWorker_SearchCompleted);

            string bookFile = Path.Combine(this.GetTheorieBasePath(), TheorielistenFile);
            LoadBooklist(bookFile);
            
            this.UserControl_Initialized(this, null);
        }

        /// <summary>
        /// Opens the start page through ShowFile, so if a chapter's source matches the start file,
        /// that chapter is loaded instead of a bare navigation.
        /// </summary>
        private void UserControl_Initialized(object sender, EventArgs e)
        {
            ShowFile(Path.Combine(this.GetTheorieBasePath(), StartFile));
        }

        /// <summary>
        /// The search entry is appended after the books, so index 0 is the first real book whenever
        /// the list has any. Setting SelectedIndex raises comboBuecher_SelectionChanged, which
        /// picks tree or search view. Load errors are shown in a message box rather than thrown.
        /// </summary>
        public void LoadBooklist(string a_filename)
        {
            try
            {
                Loader.Loader loader = new Loader.Loader();
                BuecherlisteObject buecherlisteObject = loader.Load(a_filename);
                BuecherlisteViewModel buecherlisteViewModel = BuecherlisteViewModel.Create(buecherlisteObject);
                if (!buecherlisteObject.HideFulltextSearch)
                {
                    this.AddSearchItem(buecherlisteViewModel);
                }

                comboBuecher.ItemsSource = buecherlisteViewModel;
                if (comboBuecher.Items.Count > 0)
                    comboBuecher.SelectedIndex = 0;

                m_searchWorker.SetSearchRoot(buecherlisteViewModel);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.ToString());
            }
        }

        /// <summary>
        /// Compares only the direct children of each book, case-insensitively, against the full
        /// string passed in. If several chapters match, the last one found wins. Without a match,
        /// the string goes straight to the browser.
        /// </summary>
        public void ShowFile(string a_filenameORUrl)
        {
            var buecherliste = this.GetBuecherListeViewModel();
            KapitelViewModel kapitelview = null;

            if (buecherliste != null)
            {
                foreach (BuchViewModel bookview in buecherliste)
                {
                    foreach (KapitelViewModel check in bookview.Children)
                    {
                        if (String.Compare(check.Kapitel.Source, a_filenameORUrl, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            kapitelview = check;
                        }
                    }
                }
            }

            if (kapitelview != null)
                this.LoadKapitel(kapitelview);
            else
                this.SetBrowserSource(a_filenameORUrl);
        }


        /// <summary>
        /// Hiding collapses the splitter as well as the tree, and changes the border padding to
        /// suit the browser filling the space alone.
        /// </summary>
        private void MakeKapitelTreePanelVisible(bool visible)
        {
            if (visible)
            {
                gridSplitter.Visibility = Visibility.Visible;
                treeViewGrid.Visibility = Visibility.Visible;
                browserBorder.Padding = new Thickness(1);
            }
            else
            {
                gridSplitter.Visibility = Visibility.Collapsed;
                treeViewGrid.Visibility = Visibility.Collapsed;
                browserBorder.Padding = new Thickness(0, 0, 0, 2);
            }
        }

        private BuecherlisteViewModel GetBuecherListeViewModel()
        {
            return comboBuecher.ItemsSource as BuecherlisteViewModel;
        }

        /// <summary>
        /// A non-chapter node or a null selection reaches LoadKapitel as null, which clears the
        /// browser.
        /// </summary>
        private void treeKapitel_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<Object> e)
        {
            try
            {
                this.LoadKapitel(e.NewValue as KapitelViewModel);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
        }

        /// <summary>
        /// AutoOverview chapters are rendered from HTML produced by GetHtmlSource. Every other type
        /// navigates to its Source through SetBrowserSource. A null view model, a null chapter or
        /// an empty Source clears the browser instead.
        /// </summary>
        private void LoadKapitel(KapitelViewModel a_kapitelview)
        {
            try
            {
                if (a_kapitelview != null && a_kapitelview.Kapitel != null && !string.IsNullOrEmpty(a_kapitelview.Kapitel.Source))
                {
                    KapitelObject kapitel = a_kapitelview.Kapitel;
                    switch (kapitel.Type)
                    {
                        case eKapitelType.AutoOverview:
                            browser.NavigateToString(kapitel.GetHtmlSource());
                            break;
                        default:
                            this.SetBrowserSource(kapitel.Source);
                            break;
                    }
                }
                else
                {
                    browser.Source = null;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
        }

        /// <summary>
        /// Clearing Source first forces a reload even when the new Uri equals the current one,
        /// since assigning an equal value to the dependency property would not navigate. A link
        /// that cannot form an absolute Uri throws and is reported in a message box.
        /// </summary>
        private void SetBrowserSource(string link)
        {
            try
            {
                string optimizedLink = HtmlHelper.ConvertLinkSource(link, TheorieSettings.IsBrowserCompatibility);
                browser.Source = null;
                browser.Source = new Uri(optimizedLink);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
        }

        /// <summary>
        /// Keeps the tree in step with the page: after any navigation, including links followed
        /// inside the page, the first chapter of the current book whose source matches the Uri's
        /// local path is marked selected. Zoom is reapplied because each new document starts at its
        /// own zoom. Focus is moved into the browser in every case, even when Uri is null.
        /// </summary>
        private void browser_Navigated(object sender, NavigationEventArgs e)
        {
            if (e.Uri != null)
            {
                List<KapitelViewModel> kapitelViewList = (treeKapitel.DataContext as BuchViewModel).FindBySource(e.Uri.LocalPath);
                if (kapitelViewList != null && kapitelViewList.Count >= 1)
                {
                    kapitelViewList[0].IsSelected = true;
                }

                this.RefreshZoomLevel();
            }

            this.SetFocusToBrowser();
        }

        private void m_searchWorker_NewSearchResult(object sender, NewSearchResultEventArgs e)
        {
            m_searchResultCollection.Add(e.Item);
        }

        /// <summary>
        /// Clears IsSearching so Search_CanExecute allows a new search, then reports the hit count.
        /// </summary>
        private void m_searchWorker_SearchCompleted(object sender, SearchCompletedEventArgs e)
        {
            IsSearching = false;
            MessageBox.Show("Suche beendet mit " + e.HitCount.ToString() + " Treffern");
        }

        private void comboBuecher_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The search entry shows the search panel in place of the chapter tree.
            var buch = comboBuecher.SelectedItem as BuchViewModel;
            if (buch != null && buch.Value == SearchValue)
            {
                gridSearch.Visibility = Visibility.Visible;
                treeKapitel.Visibility = Visibility.Collapsed;
            }
            else
            {
                gridSearch.Visibility = Visibility.Collapsed;
                treeKapitel.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// An empty AddedItems (the selection was cleared) passes null to LoadKapitel, which blanks
        /// the browser.
        /// </summary>
        private void lvSearchResult_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (e.AddedItems.Count > 0)
                {
                    this.LoadKapitel(e.AddedItems[0] as KapitelViewModel);
                }
                else
                {
                    this.LoadKapitel(null);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
        }

        /// <summary>
        /// Example: with the list holding "b", "a", "c" and the input " a ", the trimmed "a" is
        /// inserted at index 0, giving "a", "b", "a", "c". The backward loop then removes the later
        /// "a" at index 2, leaving "a", "b", "c". The loop starts at index 1, so the new entry is
        /// kept. The comparison is case-sensitive, so "A" and "a" both stay. Finally, the oldest
        /// entries are dropped until the count is at most MAX_LastSearchWordsCount.
        /// </summary>
        private void AddWordToLastSearchWordList(String a_searchExpression)
        {
            if (String.IsNullOrEmpty(a_searchExpression) || a_searchExpression.Trim().Length == 0)
                return;

            String searchExpression = a_searchExpression.Trim();
            LastSearchWordList.Insert(0, searchExpression);
            for (int i = LastSearchWordList.Count - 1; i >= 1; i--)
            {
                if (String.Compare(LastSearchWordList[i], searchExpression) == 0)
                    LastSearchWordList.RemoveAt(i);
            }
            while (LastSearchWordList.Count > MAX_LastSearchWordsCount)
                LastSearchWordList.RemoveAt(LastSearchWordList.Count - 1);
        }

        private void BrowseForward_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = browser.CanGoForward;
        }

        private void BrowseForward_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            browser.GoForward();
        }

        private void BrowseBack_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = browser.CanGoBack;
        }

        private void BrowseBack_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            browser.GoBack();
        }

        /// <summary>
        /// In tree mode, this is enabled only when a previous node exists and is not a book, so
        /// stepping back never lands on the book root. In search mode, it needs a selected index
        /// above 0. The Executed handler relies on this check and selects whatever FindPrev
        /// returns.
        /// </summary>
        private void PreviousPage_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (this.IsTreeViewVisible)
            {
                var selectedKapitel = this.treeKapitel.SelectedValue as KapitelViewModel;
                if (selectedKapitel != null)
                {
                    var previous = selectedKapitel.FindPrev();
                    if (previous != null && (previous is BuchViewModel) == false)
                        e.CanExecute = true;
                }
            }
            else
                e.CanExecute = this.lvSearchResult.SelectedIndex > 0;
        }

        /// <summary>
        /// Changing lvSearchResult.SelectedIndex raises lvSearchResult_SelectionChanged, which
        /// loads the chapter.
        /// </summary>
        private void PreviousPage_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (this.IsTreeViewVisible)
            {
                var selectedKapitel = this.treeKapitel.SelectedValue as KapitelViewModel;
                if (selectedKapitel != null)
                {
                    var previous = selectedKapitel.FindPrev();
                    if (previous != null)
                        previous.IsSelected = true;
                }
            }
            else
                this.lvSearchResult.SelectedIndex--;
        }

        /// <summary>
        /// In search mode, the selected index must lie between 0 and Count - 2. For example, with 3
        /// hits, index 1 is allowed, while index 2 (the last hit) and -1 (nothing selected) are
        /// not.
        /// </summary>
        private void NextPage_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (this.IsTreeViewVisible)
            {
                var selectedKapitel = this.treeKapitel.SelectedValue as KapitelViewModel;
                if (selectedKapitel != null)
                {
                    var next = selectedKapitel.FindNext();
                    if (next != null)
                        e.CanExecute = true;
                }
            }
            else
                e.CanExecute = this.lvSearchResult.SelectedIndex < (this.lvSearchResult.Items.Count - 1) && !(this.lvSearchResult.SelectedIndex < 0);
        }

        private void NextPage_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (this.IsTreeViewVisible)
            {
                var selectedKapitel = this.treeKapitel.SelectedValue as KapitelViewModel;
                if (selectedKapitel != null)
                {
                    var next = selectedKapitel.FindNext();
                    if (next != null)
                        next.IsSelected = true;
                }
            }
            else
                this.lvSearchResult.SelectedIndex++;
        }

        /// <summary>
        /// This is enabled only in tree mode when the selected chapter's parent is another chapter
        /// rather than the book. The Executed handler depends on that, because it checks neither
        /// the view mode nor the parent type itself.
        /// </summary>
        private void GoToPage_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if(this.IsTreeViewVisible)
            {
                var selectedKapitel = this.treeKapitel.SelectedValue as KapitelViewModel;
                if (selectedKapitel != null)
                {
                    var parent = selectedKapitel.Parent;
                    if (parent != null && (parent is BuchViewModel) == false)
                        e.CanExecute = true;
                }
            }
            else
                e.CanExecute = false;
        }

        private void GoToPage_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var selectedKapitel = this.treeKapitel.SelectedValue as KapitelViewModel;
            if (selectedKapitel != null)
            {
                var parent = selectedKapitel.Parent;
                if (parent != null)
                    parent.IsSelected = true;
            }
        }

        /// <summary>
        /// Zoom factor bounds. Each zoom command moves the level by 0.2, so from 1.0 it takes 15
        /// steps to reach 4.0 and 2 steps to reach 0.6.
        /// </summary>
        private const double ZoomMax = 4.0;
        private const double ZoomMin = 0.6;

        private double _zoomLevel = 1.0;
        void ZoomIn_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }
        void ZoomIn_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Floating-point sums of 0.2 can land just off the limit, so each step is capped at it.
            if (_zoomLevel < ZoomMax)
                _zoomLevel = Math.Min(ZoomMax, _zoomLevel + 0.2);

            this.RefreshZoomLevel();
        }

        void ZoomOut_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }
        /// <summary>
        /// Math.Max clamps the result at ZoomMin in the same way that ZoomIn clamps at ZoomMax.
        /// </summary>
        void ZoomOut_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (_zoomLevel > ZoomMin)
                _zoomLevel = Math.Max(ZoomMin, _zoomLevel - 0.2);

            this.RefreshZoomLevel();
        }

        /// <summary>
        /// Sets the CSS zoom of the current page body through late-bound script execution. The
        /// factor is formatted with the current culture, so a comma decimal separator is replaced:
        /// 1,2 becomes 1.2 for the script. Any failure, such as no document loaded yet, is
        /// swallowed so that zoom never interrupts navigation.
        /// </summary>
        private void RefreshZoomLevel()
        {
            try
            {
                if (browser.Document != null)
                {
                    dynamic document = browser.Document;
                    if ((document != null) && (document.body != null) && (document.body.style != null))
                    {
                        document.parentWindow.execScript("document.body.style.zoom=" + _zoomLevel.ToString().Replace(",", ".") + ";");
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// A parameter that is blank after trimming, or a search already running, disables the
        /// command.
        /// </summary>
        private void Search_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            String text = e.Parameter as String;
            e.CanExecute = !String.IsNullOrEmpty(text) && (text.Trim().Length > 0) && (!this.IsSearching);
        }

        /// <summary>
        /// The order matters. The term is recorded, old results are cleared and the list is rebound
        /// before IsSearching is set and the worker starts, so the first hits land in an empty,
        /// bound collection.
        /// </summary>
        private void Search_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            String text = e.Parameter as String;
            if(String.IsNullOrEmpty(text))
                return;

            this.AddWordToLastSearchWordList(text);
            m_searchResultCollection.Clear();
            lvSearchResult.ItemsSource = m_searchResultCollection;
            IsSearching = true;
            SearchRequest request = new SearchRequest(text);
            m_searchWorker.Start(request);
        }

        /// <summary>
        /// Mode switch for the page commands. comboBuecher_SelectionChanged collapses the tree when
        /// the search entry is chosen, so false means the search result list is in use.
        /// </summary>
        private bool IsTreeViewVisible
        {
            get { return treeKapitel.Visibility == Visibility.Visible; }
        }

        /// <summary>
        /// Builds the synthetic combo entry that comboBuecher_SelectionChanged recognizes by
        /// SearchValue.
        /// </summary>
        private void AddSearchItem(BuecherlisteViewModel a_buecherlisteViewModel)
        {
            var buch = new BuchObject(eBuchdefinitionType.Definition);
            buch.TitleText = "Volltextsuche...";
            a_buecherlisteViewModel.Add(new BuchViewModel(buch, TheorieBrowser.SearchValue));
        }

        private void MakeButtonLeisteVisible(Boolean visible)
        {
            if (visible)
            {
                buttonLeiste.Visibility = Visibility.Visible;
            }
            else
            {
                buttonLeiste.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Resolves the content folder under the application base directory, independent of the
        /// current working directory.
        /// </summary>
        private string GetTheorieBasePath()
        {
            const string theorieBasePath = "Theorie";
            return Path.Combine(AppDomain.CurrentDomain.SetupInformation.ApplicationBase, theorieBasePath);
        }

        /// <summary>
        /// Focus is only attempted once the hosted browser window has a handle. TabInto moves
        /// keyboard input to the first element of the page. Failures are ignored.
        /// </summary>
        private void SetFocusToBrowser()
        {
            try
            {
                if (browser.Handle != IntPtr.Zero)
                {
                    (browser as IKeyboardInputSink).TabInto(new TraversalRequest(FocusNavigationDirection.First));
                }
            }
            catch { }
        }

        private void gridSplitter_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            SetFocusToBrowser();
        }

        private void treeKapitel_Collapsed(object sender, RoutedEventArgs e)
        {
            // The toggled node is the one whose expander button raised the event.
            var toggle = e.OriginalSource as FrameworkElement;
            var item = toggle != null ? toggle.DataContext as KapitelViewModel : null;
            if (item != null)
            {
                item.IsExpanded = false;
            }
        }

        /// <summary>
        /// Virtual links cannot be loaded as real addresses, so their navigation is cancelled. The
        /// chapter number in the link is looked up in the current book. When a chapter matches, it
        /// is selected and its generated HTML is shown. This work is queued on the dispatcher so it
        /// runs after the cancelled Navigating event has finished. If no chapter matches, the
        /// navigation just stays cancelled. Other links pass through untouched.
        /// </summary>
        private void browser_OnNavigating(object sender, NavigatingCancelEventArgs e)
        {
            string link = e.Uri == null ? string.Empty : e.Uri.ToString();
            if (AutoOverviewHelper.IsVirtualLink(link))
            {
                e.Cancel = true;

                var kapitelnumber = AutoOverviewHelper.GetKapitelnumberOfVirtualLink(link);
                var buch = treeKapitel.DataContext as BuchViewModel;
                if (buch != null)
                {
                    string html = buch.Kapitel.GetHtmlSource();
                    KapitelViewModel kapitel = buch.FindByKapitelNumber(kapitelnumber);
                    if (kapitel != null)
                    {
                        html = kapitel.Kapitel.GetHtmlSource();

                        var callback = new Action(() =>
                        {
                            kapitel.IsSelected = true;
                            browser.NavigateToString(html);
                        });

                        Dispatcher.BeginInvoke(callback);
                    }
                }

                return;
            }
        }

        private void browser_SourceUpdated(object sender, System.Windows.Data.DataTransferEventArgs e)
        {

        }

        private void browser_TargetUpdated(object sender, System.Windows.Data.DataTransferEventArgs e)
        {

        }

        /// <summary>
        /// Reapplies zoom once the document has fully loaded, as the Navigated handler may run
        /// before the body exists.
        /// </summary>
        private void Browser_LoadCompleted(object sender, NavigationEventArgs e)
        {
            this.RefreshZoomLevel();
        }
    }
}
