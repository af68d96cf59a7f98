using System;
using System.Windows;
using Wpf.Ui;

namespace ValmeLia.UIApp.Services
{
    /// <summary>
    /// Gives the navigation control its pages, resolved through the project's ServiceProvider
    /// (and so through the container, which also builds unregistered concrete pages).
    /// </summary>
    public class PageService : IPageService
    {
        private readonly IServiceProvider _serviceProvider;

        public PageService(IServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider;
        }

        public FrameworkElement GetPage(Type pageType)
        {
            if (!typeof(FrameworkElement).IsAssignableFrom(pageType))
            {
                throw new InvalidOperationException($"{pageType} is not a WPF element and cannot be a page.");
            }

            return _serviceProvider.GetService(pageType) as FrameworkElement;
        }
    }
}
