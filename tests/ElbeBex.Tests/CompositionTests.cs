/*
 * Builds a MEF type catalog from the part assemblies next to the test binaries, keeping only the
 * types that load. It then creates the program's container with the start exports added. For each
 * of five contracts it compares how many exports the container can supply with how many catalog
 * parts declare that contract. Every mismatch is collected into one list, so a failure names all
 * the contracts and parts involved at once.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.ComponentModel.Composition.ReflectionModel;
using System.IO;
using System.Linq;
using System.Reflection;
using Caliburn.Micro;
using ElbeBex.Core;
using ElbeBex.DeviceBrowser;
using ElbeBex.UrbNet;
using ElbeBex.View;
using Xunit;

namespace ElbeBex.Tests
{
    public class CompositionTests
    {
        /// <summary>
        /// The parts' assemblies the start puts in its catalog. Without WPF their view types cannot load,
        /// so the catalog takes the types that do (the links, permissions and factories among them).
        /// </summary>
        private static ComposablePartCatalog PartsWithoutWpf()
        {
            // PartComposition.PartAssemblies is used as a file search pattern in the base
            // directory.
            var types = Directory.GetFiles(AppContext.BaseDirectory, PartComposition.PartAssemblies)
                .Select(Assembly.LoadFrom)
                .SelectMany(a =>
                {
                    // ReflectionTypeLoadException lists the types it could load and null for the
                    // ones it could not; only the non-null ones are kept.
                    try { return a.GetTypes(); }
                    catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); }
                });
            return new TypeCatalog(types);
        }

        [Fact]
        public void TheShellAndEveryLinkPermissionAndNetServiceFactoryOfThePartsCompose()
        {
            var catalog = PartsWithoutWpf();
            using (var container = PartComposition.CreateContainer(catalog, null, new EventAggregator()))
            {
                PartComposition.AddStartExports(container, null, null);

                var declared = new List<string>();
                var rejected = new List<string>();
                foreach (var contract in new[] { typeof(IShellView), typeof(IDeviceAppLink), typeof(IToolLink), typeof(UserPermission), typeof(INetServiceFactory) })
                {
                    var name = AttributedModelServices.GetContractName(contract);
                    // GetPartType returns a Lazy, so .Value yields the part's Type for its full
                    // name.
                    var parts = catalog.Parts.Where(p => p.ExportDefinitions.Any(d => d.ContractName == name))
                        .Select(p => ReflectionModelServices.GetPartType(p).Value.FullName).ToList();
                    // Lazy exports: the parts are not created, only checked for their imports.
                    var composed = container.GetExports(contract, null, null).Count();
                    declared.AddRange(parts);
                    // For example, if three parts declare IToolLink and two compose, the entry
                    // reads "IToolLink: 2 of 3 compose (...)".
                    if (composed != parts.Count)
                        rejected.Add(string.Format("{0}: {1} of {2} compose ({3})", contract.Name, composed, parts.Count, string.Join(", ", parts)));
                }

                // Asserting known parts shows the catalog really held them, so an empty catalog
                // cannot pass with an empty rejected list.
                Assert.Contains("ElbeBex.View.ShellViewModel", declared);
                Assert.Contains("ElbeBex.View.OpenSettingsPermission", declared);
                Assert.Empty(rejected);
            }
        }
    }
}
