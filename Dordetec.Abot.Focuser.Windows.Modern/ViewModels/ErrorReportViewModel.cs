namespace Dordetec.Abot.Focuser.Windows.Modern.ViewModels
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Reflection;

    using Microsoft.Extensions.DependencyInjection;

    using Dordetec.Abot.Focuser.Windows.Modern.Managers;

    using ReactiveUI;

    /// <summary>
    /// ErrorReportViewModel
    /// </summary>
    public class ErrorReportViewModel : ReactiveObject
    {
        /// <summary>
        /// The email
        /// </summary>
        private string email;

        /// <summary>
        /// The body
        /// </summary>
        private string body;

        /// <summary>
        /// The subject
        /// </summary>
        private string subject;

        /// <summary>
        /// Gets or sets the email.
        /// </summary>
        /// <value>
        /// The email.
        /// </value>
        public string Email
        {
            get
            {
                return email;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref email, value);
            }
        }

        /// <summary>
        /// Gets or sets the subject.
        /// </summary>
        /// <value>
        /// The subject.
        /// </value>
        public string Subject
        {
            get
            {
                return subject;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref subject, value);
            }
        }

        /// <summary>
        /// Gets or sets the body.
        /// </summary>
        /// <value>
        /// The body.
        /// </value>
        public string Body
        {
            get
            {
                return body;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref body, value);
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ErrorReportViewModel"/> class.
        /// </summary>
        public ErrorReportViewModel()
        {
            // Default recipient; the user may change it before sending.
            Email = "bugreport@vendor.example";
        }

        /// <summary>
        /// Fills the subject and body with the exception.
        /// </summary>
        /// <param name="e">The exception.</param>
        public void FillWithException(Exception e)
        {
            // The subject carries the full type name of the exception, so reports can be grouped
            // by type.
            Subject = "[SteelGo II] " + e.GetType().ToString();
            // ToString includes the message, stack trace and inner exceptions, which can make the
            // body long.
            Body = e.ToString();
        }

        /// <summary>
        /// Sends the mail.
        /// </summary>
        public void SendErrorReport()
        {
            // Subject and body are escaped because exception text holds spaces, ampersands and
            // line breaks that would split the query; null is sent as an empty value.
            Process.Start("mailto:" + Email + "?subject=" + Uri.EscapeDataString(Subject ?? string.Empty) + "&body=" + Uri.EscapeDataString(Body ?? string.Empty));
        }

        /// <summary>
        /// Shows the logs.
        /// </summary>
        public void ShowLogs()
        {
            // Opens the folder under the machine-wide application data path, so the logs are
            // shared by all users.
            Process.Start(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                "DorteNor", "SteelGo II", "logs"));
        }

        /// <summary>
        /// Shows the privacy policy.
        /// </summary>
        public void ShowPrivacyPolicy()
        {
            // The privacy folder is looked up one level above the directory of the running
            // assembly, so it depends on the install layout.
            Process.Start(Path.Combine(new DirectoryInfo(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)).Parent.FullName, "privacy"));
        }
    }
}
