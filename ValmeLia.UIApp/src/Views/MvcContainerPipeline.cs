using System;
using Onbox.Abstractions.V9;
using Onbox.Mvc.Revit.V9;

using Onbox.Mvc.V9.Messaging;

using ValmeLia.UIApp.Services;

using Wpf.Ui;

using ValmeLia.UIApp.Views.Views.BOM;
using ValmeLia.UIApp.Views.Views.Settings;
using ValmeLia.UIApp.Views.Views.Update;
using ValmeLia.UIApp.Views.Views.Error;
using ValmeLia.UIApp.Views.Views.Help;


namespace ValmeLia.UIApp.Views
{
    /// <summary>
    /// This is a 'special' class. 
    /// Public interface defining container (dependency injection) pipeline used by MVC.
    /// No methods or responsibilities are expected by this class besides data marshalling the IContainer - it passes along the 'baton' to the next MVC might need to know about.
    /// </summary>
    public class MvcContainerPipeline : IContainerPipeline
    {
        public IContainer Pipe(IContainer container)
        {
            container.AddRevitMvc();


            // These services are singletons, so every view resolved from this container shares one
            // instance each.
            container.AddSingleton<IServiceProvider, ValmeLia.UIApp.Services.ServiceProvider>();
            container.AddSingleton<IPageService, PageService>();
            // The full names pin navigation to the WPF-UI types.
            container.AddSingleton<Wpf.Ui.INavigationService, Wpf.Ui.NavigationService>();
            container.AddSingleton<IMessageService, MessageBoxService>();

            // Views are transient, so each request builds a new window rather than reusing one
            // that may already be closed.
            container.AddTransient<EnumerateRunView>();
            container.AddTransient<SettingsView>();
            container.AddTransient<AboutView>();
            container.AddTransient<UpdateDialog>();
            container.AddTransient<ErrorView>();
            container.AddTransient<HelpView>();

            return container;
        }
    }
}
