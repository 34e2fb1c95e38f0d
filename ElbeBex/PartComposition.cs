using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using Caliburn.Micro;
using Net.Services;

namespace ElbeBex
{
    /// <summary>
    /// The program's MEF container: the parts' exports plus what no part exports and the start provides.
    /// Loads no WPF type of its own.
    /// </summary>
    public static class PartComposition
    {
        /// <summary>
        /// The parts that export (007 ElbeBex.Core, 027 ElbeBex.UrbNet, 028 ElbeBex.View, 009 ElbeBex.DeviceBrowser
        /// and the tools ElbeBex.&lt;Tool&gt;) all lie beside the program under this name.
        /// </summary>
        public const string PartAssemblies = "ElbeBex.*.dll";

        public static ComposablePartCatalog CreateCatalog(string folder)
        {
            return new DirectoryCatalog(folder, PartAssemblies);
        }

        /// <summary>
        /// The container over the catalog, holding the window manager, the event aggregator and itself.
        /// Thread-safe: view models ask IoC for parts from worker threads too.
        /// </summary>
        public static CompositionContainer CreateContainer(ComposablePartCatalog catalog, IWindowManager windowManager, IEventAggregator events)
        {
            var container = new CompositionContainer(catalog, true);
            var batch = new CompositionBatch();
            batch.AddExportedValue<IWindowManager>(windowManager);
            batch.AddExportedValue<IEventAggregator>(events);
            batch.AddExportedValue<CompositionContainer>(container);
            container.Compose(batch);
            return container;
        }

        /// <summary>
        /// Adds the tools' host of the network and the program's details once the culture is chosen: the
        /// network's thread takes the culture current when it starts, and the details are localized texts.
        /// </summary>
        public static void AddStartExports(CompositionContainer container, IUrbHost host, ElbeBex.View.IAppInfo appInfo)
        {
            var batch = new CompositionBatch();
            batch.AddExportedValue<IUrbHost>(host);
            batch.AddExportedValue<ElbeBex.View.IAppInfo>(appInfo);
            // The tools' window profiles (021, 024) are JSON files in profiles/ beside the program.
            batch.AddExportedValue<ElbeBex.Core.Profiles.IProfileStorage>(
                new ElbeBex.Core.Profiles.JsonFileStorage.JsonFileProfileStorage(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "profiles")));
            container.Compose(batch);
        }
    }
}
