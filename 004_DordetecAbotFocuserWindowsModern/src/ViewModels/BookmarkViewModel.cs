using ReactiveUI;

namespace Dordetec.Abot.Focuser.Windows.Modern.ViewModels
{
    /// <summary>
    /// A position bookmarked from the ribbon, with its description.
    /// </summary>
    public class BookmarkViewModel : ReactiveObject
    {
        private double position;
        private string description;

        public BookmarkViewModel(double position, string description)
        {
            this.position = position;
            this.description = description;
        }

        public double Position
        {
            get => position;
            set => this.RaiseAndSetIfChanged(ref position, value);
        }

        public string Description
        {
            get => description;
            set => this.RaiseAndSetIfChanged(ref description, value);
        }
    }
}
