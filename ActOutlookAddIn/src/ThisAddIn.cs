using System.Configuration;
using Outlook = Microsoft.Office.Interop.Outlook;

using Act.Outlook.API.Services;
using Act.Outlook.API.Services.Database;
using Act.Outlook.API.Services.Integration;
using Act.Outlook.API.Services.Logging;
using Act.Outlook.API.Services.Templates;
using Act.WebAPI;
using ActOutlookAddIn.Services;

namespace ActOutlookAddIn
{
    /// <summary>
    /// The add-in's start: the host calls Startup when it loads the add-in, CreateRibbonExtensibilityObject
    /// when it loads the ribbon and Shutdown when it unloads the add-in.
    /// </summary>
    public class ThisAddIn
    {
        private const string TypeName = nameof(ThisAddIn);

        private ThemeService _themeService;
        private ActDatabaseService _databaseService;

        public OutlookApplication OutlookApplication { get; private set; }

        /// <summary>
        /// Registers the services, the log first since several classes read it when they are first
        /// used; connects the primary database named in the add-in's settings; then follows Outlook.
        /// </summary>
        public void Startup(Outlook.Application application)
        {
            var services = ServiceContainer.Current;
            var log = new LogSupport();
            services.Register<ILogSupport>(log);
            log.BeginMethod(TypeName, nameof(Startup));

            services.Register<ISettingsService>(new SettingsService());
            _themeService = new ThemeService();
            services.Register<IThemeService>(_themeService);
            services.Register<ITemplateService>(new TemplateService());
            services.Register<ICoreCommandService>(new CoreCommandService());
            services.Register<IOutLookEventService>(new OutLookEventService());
            _databaseService = new ActDatabaseService();
            services.Register<IActDatabaseService>(_databaseService);
            services.Register<IAppointmentWatcher>(new AppointmentWatcher());

            _databaseService.Connect(ConfigurationManager.AppSettings["PrimaryDatabase"],
                ConfigurationManager.AppSettings["PrimaryDatabaseAddress"]);
            OutlookApplication = new OutlookApplication(application);
            log.EndMethod(TypeName, nameof(Startup));
        }

        public ActRibbon CreateRibbonExtensibilityObject()
        {
            Globals.Ribbons.ActRibbon = new ActRibbon();
            return Globals.Ribbons.ActRibbon;
        }

        /// <summary>
        /// Stops the theme polling and cancels the database's calls.
        /// </summary>
        public void Shutdown()
        {
            _themeService.Dispose();
            _databaseService.PrimaryDatabase.Close();
        }
    }
}
