using ReactiveUI;

namespace Dordetec.Abot.Focuser.Windows.Modern.ViewModels
{
    /// <summary>
    /// A position bookmarked from the ribbon, with its description.
    /// </summary>
    public class BookmarkViewModel : ReactiveObject
    {
        public BookmarkViewModel(double position, string description)
        {
            Position = position;
            Description = description;
        }

        public double Position { get; }

        public string Description { get; }
    }
}
