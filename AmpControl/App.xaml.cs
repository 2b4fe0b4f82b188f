using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using System.Windows;

using AmpControl.Core.Services;
using AmpControl.Views;

using Caliburn.Micro;

namespace AmpControl
{
    /// <summary>
    /// Start of the program: composes the parts that this assembly exports, then shows the shell
    /// in its window and attaches the view, which opens the USB connection.
    /// </summary>
    public partial class App : Application
    {
        private CompositionContainer _container;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            this._container = new CompositionContainer(new AssemblyCatalog(typeof(App).Assembly));
            IoC.GetInstance = this.GetInstance;

            IShell shell = IoC.Get<IShell>();
            ShellView window = new ShellView { DataContext = shell };
            window.Show();
            ((IViewAware)shell).AttachView(window, null);
        }

        private object GetInstance(Type service, string key)
        {
            string contract = string.IsNullOrEmpty(key) ? AttributedModelServices.GetContractName(service) : key;
            return this._container.GetExportedValues<object>(contract).FirstOrDefault();
        }
    }
}
