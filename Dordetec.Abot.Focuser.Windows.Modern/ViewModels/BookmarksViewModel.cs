using System.Collections.Generic;
using ReactiveUI;

namespace Dordetec.Abot.Focuser.Windows.Modern.ViewModels
{
    /// <summary>
    /// The bookmarks window's view model: the focuser view model whose Settings hold the
    /// bookmarks, and the rows selected in the window.
    /// </summary>
    public class BookmarksViewModel : ReactiveObject
    {
        private List<object> selectedBookmarks = new List<object>();

        public BookmarksViewModel(FocuserViewModel focuserViewModel)
        {
            FocuserViewModel = focuserViewModel;
        }

        public FocuserViewModel FocuserViewModel { get; }

        public List<object> SelectedBookmarks
        {
            get => selectedBookmarks;
            set => this.RaiseAndSetIfChanged(ref selectedBookmarks, value);
        }
    }
}
