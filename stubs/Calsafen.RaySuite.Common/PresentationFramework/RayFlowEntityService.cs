// Stand-in for the vendor's Calsafen.RaySuite.Common library: the RayFlow entity service that RayApplication holds
// (sign-in to the server the URL resolver names, with a small sign-in dialog built in code).
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using Calsafen.RaySuite.Common.Core.Services;
using Calsafen.RaySuite.Common.Domain.Events;
using Calsafen.RaySuite.Common.Messaging;
using Calsafen.RaySuite.Common.Practises.Mvvm;
using Calsafen.RaySuite.Common.PresentationFramework;
using Calsafen.RaySuite.Common.PresentationFramework.Services.Implementation.MessageBox;
using Calsafen.RaySuite.Common.RayFlow.Exceptions;
using Calsafen.RaySuite.Common.RayFlow.Helpers;

namespace Calsafen.RaySuite.Common.RayFlow.Services
{
    /// <summary>
    /// The application's RayFlow sign-in: the server, the signed-in user and the preferred project.
    /// </summary>
    public abstract class RayFlowEntityService : NotifyPropertyChangedImpl
    {
        /// <summary>
        /// The key the program decrypts a passed-on password with (see the silent mode).
        /// </summary>
        private const string PasswordKey = "b4e29a02-3fd7-4cc5-8767-20343814bfca";

        private readonly RayApplication application;

        private readonly IRayFlowUrlResolver urlResolver;

        private RayFlowProjectInfo preferredProject;

        protected RayFlowEntityService(RayApplication application, IRayFlowUrlResolver urlResolver)
        {
            this.application = application;
            this.urlResolver = urlResolver;
            var url = urlResolver.GetRayFlowServerUrl();
            this.Info = string.IsNullOrWhiteSpace(url) ? null : new RayFlowInfo(url);
        }

        /// <summary>
        /// The server; null when no URL is configured.
        /// </summary>
        public RayFlowInfo Info { get; private set; }

        public RayFlowProjectInfo PreferredProject
        {
            get { return this.preferredProject; }
            set
            {
                this.preferredProject = value;
                this.RaisePropertyChanged(nameof(this.PreferredProject));
            }
        }

        public string UserName
        {
            get { return this.Info?.UserName; }
        }

        public bool IsAuthenticated
        {
            get { return this.Info != null && this.Info.IsAuthenticated; }
        }

        /// <summary>
        /// Signs in; a success publishes the encrypted password. With refresh, PropertyChanged("") follows.
        /// </summary>
        public void Login(string userName, SecureString password, bool refresh)
        {
            var plain = new NetworkCredential(string.Empty, password).Password;
            if (this.Info.Login(userName, plain))
            {
                this.application.EventAggregator.GetEvent<RayFlowAuthenticatedEvent>().Publish(new RayFlowAuthenticatedPayLoad(LegacyPasswordHelper.Encrypt(plain, PasswordKey)));
            }

            if (refresh)
            {
                this.RaiseAllPropertiesChanged();
            }
        }

        /// <summary>
        /// Asks for user, password and project until the sign-in succeeds or is cancelled; without a server
        /// it offers to configure one.
        /// </summary>
        public void Login(IMessageBoxService messageBoxService, ref RayFlowProjectInfo project)
        {
            if (this.Info == null)
            {
                if (messageBoxService.Show("No RayFlow server is configured. Configure it now?", "RayFlow", null, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    this.urlResolver.ServerConfigurator?.Invoke();
                }

                return;
            }

            try
            {
                var data = new LoginData(this.Info.GetProjects());
                while (messageBoxService.Show(data) == MessageBoxResult.OK)
                {
                    this.Login(data.UserName, data.Password, false);
                    if (this.IsAuthenticated)
                    {
                        this.PreferredProject = project = data.Project;
                        this.RaiseAllPropertiesChanged();
                        return;
                    }

                    messageBoxService.ShowErrorMessage("The RayFlow server refused the user name or password.");
                }
            }
            catch (RayFlowConnectionException ex)
            {
                messageBoxService.ShowErrorMessage(ex);
            }
        }

        /// <summary>
        /// The sign-in dialog's content: user, password and project.
        /// </summary>
        private sealed class LoginData : BaseMessageBoxData
        {
            private static readonly DataTemplate Template = CreateTemplate();

            public LoginData(IEnumerable<RayFlowProjectInfo> projects)
                : base("Sign in to RayFlow", MessageBoxImage.None, MessageBoxButton.OKCancel)
            {
                this.Title = "RayFlow";
                this.Projects = projects.ToList();
            }

            public string UserName { get; set; }

            public SecureString Password { get; set; }

            public List<RayFlowProjectInfo> Projects { get; private set; }

            public RayFlowProjectInfo Project { get; set; }

            public override DataTemplate MessageContentTemplate
            {
                get { return Template; }
            }

            private static DataTemplate CreateTemplate()
            {
                var panel = new FrameworkElementFactory(typeof(StackPanel));
                var user = new FrameworkElementFactory(typeof(TextBox));
                user.SetBinding(TextBox.TextProperty, new Binding(nameof(UserName)) { UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
                var password = new FrameworkElementFactory(typeof(PasswordBox));
                password.AddHandler(PasswordBox.PasswordChangedEvent, new RoutedEventHandler((s, e) => ((LoginData)((PasswordBox)s).DataContext).Password = ((PasswordBox)s).SecurePassword));
                var project = new FrameworkElementFactory(typeof(ComboBox));
                project.SetBinding(ItemsControl.ItemsSourceProperty, new Binding(nameof(Projects)));
                project.SetValue(ItemsControl.DisplayMemberPathProperty, nameof(RayFlowProjectInfo.Id));
                project.SetBinding(Selector.SelectedItemProperty, new Binding(nameof(Project)));
                foreach (var (label, field) in new[] { ("User", user), ("Password", password), ("Project", project) })
                {
                    var text = new FrameworkElementFactory(typeof(TextBlock));
                    text.SetValue(TextBlock.TextProperty, label);
                    text.SetValue(FrameworkElement.MarginProperty, new Thickness(0, 4, 0, 2));
                    panel.AppendChild(text);
                    panel.AppendChild(field);
                }

                return new DataTemplate { VisualTree = panel };
            }
        }
    }
}
