/*
 * Produces Word reports for a device and opens them. Each public method creates a report generator
 * over the host, passes it to PrintBase with a callback that picks the report kind, and disposes
 * the generator afterwards. PrintBase asks the user for the report's header fields, then for a
 * target .docx path, initialises the generator for the device, writes the report through the
 * callback and opens the result. Cancelling either dialog yields false without calling Init;
 * generation failures are shown in an error window and also yield false.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Caliburn.Micro;
using Net.Services;
using Net.Services.Rcu;
using ElbeBex.Core;
using ElbeBex.View;

namespace ElbeBex.RcuV2
{
    public static class PrintHelper
    {
        /// <summary>
        /// The callback receives the chosen file path, the updated print parameters and the
        /// generator, and must write the file; PrintBase awaits it before opening the result.
        /// </summary>
        static async Task<bool> PrintBase(IReportGenerator gen, IUserSettingsProvider settings, IUrbHost host, string devicePath, string reportDisplayName, Func<string, PrintParamConfig, IReportGenerator, Task> printCallback)
        {
            // Missing stored settings fall back to fresh objects, so a first run starts with
            // PrintParamConfig defaults and a save folder set to the user's Personal (Documents)
            // folder.
            var config = settings.GetCurentUserSetting<PrintParamConfig>() ?? new PrintParamConfig();

            var printSettings = settings.GetCurentUserSetting<PrintWindowSettings>() ?? new PrintWindowSettings { SaveFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal) };
            
            var vm = new PrintParamViewModel();
            
            vm.LoadFrom(config);

            bool? showResult = null;

            var device = host.GetMap().GetDevice(devicePath);

                
            // showResult is read right after this call, so the check below depends on the dialog
            // having been shown and closed before OnUIThread returns; a dialog closed without a
            // choice leaves null, which counts as cancel.
            Execute.OnUIThread(() => showResult = IoC.Get<IWindowManager>().ShowDialog(vm));

            if (showResult != true)
                return false;

            // The suggested name joins the report title, the device's display name and today's
            // date as two-digit year, month and day; a title "Map" on device "K1" gives "Map K1
            // (yy-MM-dd).docx" with the date filled in.
            var fileName = $"{reportDisplayName} {device.DisplayName} ({DateTime.Now:yy-MM-dd}).docx";

            var path = IoC.Get<IWindowManager>().ShowSaveFileDialog(reportDisplayName, "*.docx", RS.PrintHelpe_WordDoc___docx____docx, printSettings.SaveFolder, fileName);

            // A null path means the save dialog was cancelled.
            if (path == null)
                return false;

            // The folder of the chosen file is stored before generation starts, so the next save
            // dialog opens there even if this report then fails.
            printSettings.SaveFolder = Path.GetDirectoryName(path);

            settings.SetCurentUserSetting(printSettings);

            try
            {
                // The dialog values are written into config and persisted only after Init
                // succeeds, so a failed Init leaves the stored parameters unchanged; SaveTo also
                // stamps config with the current time.
                await gen.Init(devicePath);
                vm.SaveTo(config);
                settings.SetCurentUserSetting(config);
                
                await printCallback(path, config, gen);

                
                // The file is passed to explorer.exe only after the callback's task has completed,
                // so the finished report is what gets opened.
                Process.Start("explorer.exe", path);

                return true;
            }
            catch(ObjectDisposedException x)
            {
                IoC.Get<IWindowManager>().ShowError(RS.PrintHelper_PrintError, string.Format(RS.PrintHelper_PrintError_ObjectDisposedEx, reportDisplayName), x);
            }
            catch (Exception ex)
            {
                IoC.Get<IWindowManager>().ShowError(RS.PrintHelper_PrintError, string.Format(RS.PrintHelper_PrintError_Ex, reportDisplayName), ex);
            }

            return false;
        }

        /// <summary>
        /// Builds a control modes map with a LocReportGenerator. The finally block disposes the
        /// generator whether PrintBase returned true, false or threw; a failure in Dispose is shown
        /// as a save error instead of propagating, so it does not replace PrintBase's result.
        /// </summary>
        public static async Task<bool> LocGenerateControlModesMap(IUserSettingsProvider settings, IUrbHost host, string devicePath)
        {
            var loc = new LocReportGenerator(host);
            try
            {
                return await PrintBase(loc, settings, host, devicePath, RS.RcuV2_Control_Modes_Map, (path, config, gen) => gen.GenerateControlModesMap(path, config));
            }
            finally
            {
                try
                {
                    loc.Dispose();
                }
                catch (Exception ex)
                {
                    IoC.Get<IWindowManager>().ShowError(RS.PrintHelper_SaveError, string.Format(RS.PrintHelpe_Doc_Save_Error___0__, RS.RcuV2_Control_Modes_Map), ex);
                }
            }
        }

        /// <summary>
        /// Same flow with a LocReportGenerator, writing the telemetry report under the current
        /// values title.
        /// </summary>
        public static async Task<bool> LocGenerateTelemetryReport(IUserSettingsProvider settings, IUrbHost host, string devicePath)
        {
            var loc = new LocReportGenerator(host);
            try
            {
                return await PrintBase(loc, settings, host, devicePath, RS.RcuV2_Current_Values_Map, (path, config, gen) => gen.GenerateTelemetryReport(path, config));
            }
            finally
            {
                try
                {
                    loc.Dispose();
                }
                catch (Exception ex)
                {
                    IoC.Get<IWindowManager>().ShowError(RS.PrintHelper_SaveError, string.Format(RS.PrintHelpe_Doc_Save_Error___0__, RS.RcuV2_Current_Values_Map), ex);
                }
            }
        }

        /// <summary>
        /// Control modes map through a GlideReportGenerator; disposal and its error handling match
        /// the Loc methods.
        /// </summary>
        public static async Task<bool> GlideGenerateControlModesMap(IUserSettingsProvider settings, IUrbHost host, string devicePath)
        {
            var loc = new GlideReportGenerator(host);
            try
            {
                return await PrintBase(loc, settings, host, devicePath, RS.RcuV2_Control_Modes_Map, (path, config, gen) => gen.GenerateControlModesMap(path, config));
            }
            finally
            {
                try
                {
                    loc.Dispose();
                }
                catch (Exception ex)
                {
                    IoC.Get<IWindowManager>().ShowError(RS.PrintHelper_SaveError, string.Format(RS.PrintHelpe_Doc_Save_Error___0__, RS.RcuV2_Control_Modes_Map), ex);
                }
            }
        }

        /// <summary>
        /// Telemetry report through a GlideReportGenerator, titled as the current values map.
        /// </summary>
        public static async Task<bool> GlideGenerateTelemetryReport(IUserSettingsProvider settings, IUrbHost host, string devicePath)
        {
            var loc = new GlideReportGenerator(host);
            try
            {
                return await PrintBase(loc, settings, host, devicePath, RS.RcuV2_Current_Values_Map, (path, config, gen) => gen.GenerateTelemetryReport(path, config));
            }
            finally
            {
                try
                {
                    loc.Dispose();
                }
                catch (Exception ex)
                {
                    IoC.Get<IWindowManager>().ShowError(RS.PrintHelper_SaveError, string.Format(RS.PrintHelpe_Doc_Save_Error___0__, RS.RcuV2_Current_Values_Map), ex);
                }
            }
        }

        /// <summary>
        /// Control modes map through a DmeReportGenerator.
        /// </summary>
        public static async Task<bool> DmeGenerateControlModesMap(IUserSettingsProvider settings, IUrbHost host, string devicePath)
        {
            var loc = new DmeReportGenerator(host);
            try
            {
                return await PrintBase(loc, settings, host, devicePath, RS.RcuV2_Control_Modes_Map, (path, config, gen) => gen.GenerateControlModesMap(path, config));
            }
            finally
            {
                try
                {
                    loc.Dispose();
                }
                catch (Exception ex)
                {
                    IoC.Get<IWindowManager>().ShowError(RS.PrintHelper_SaveError, string.Format(RS.PrintHelpe_Doc_Save_Error___0__, RS.RcuV2_Control_Modes_Map), ex);
                }
            }
        }

        /// <summary>
        /// Telemetry report through a DmeReportGenerator.
        /// </summary>
        public static async Task<bool> DmeGenerateTelemetryReport(IUserSettingsProvider settings, IUrbHost host, string devicePath)
        {
            var loc = new DmeReportGenerator(host);
            try
            {
                return await PrintBase(loc, settings, host, devicePath, RS.RcuV2_Current_Values_Map, (path, config, gen) => gen.GenerateTelemetryReport(path, config));
            }
            finally
            {
                try
                {
                    loc.Dispose();
                }
                catch (Exception ex)
                {
                    IoC.Get<IWindowManager>().ShowError(RS.PrintHelper_SaveError, string.Format(RS.PrintHelpe_Doc_Save_Error___0__, RS.RcuV2_Current_Values_Map), ex);
                }
            }
        }

        /// <summary>
        /// Control modes map through an FfmReportGenerator.
        /// </summary>
        public static async Task<bool> FfmGenerateControlModesMap(IUserSettingsProvider settings, IUrbHost host, string devicePath)
        {
            var loc = new FfmReportGenerator(host);
            try
            {
                return await PrintBase(loc, settings, host, devicePath, RS.RcuV2_Control_Modes_Map, (path, config, gen) => gen.GenerateControlModesMap(path, config));
            }
            finally
            {
                try
                {
                    loc.Dispose();
                }
                catch (Exception ex)
                {
                    IoC.Get<IWindowManager>().ShowError(RS.PrintHelper_SaveError, string.Format(RS.PrintHelpe_Doc_Save_Error___0__, RS.RcuV2_Control_Modes_Map), ex);
                }
            }
        }

        /// <summary>
        /// Telemetry report through an FfmReportGenerator.
        /// </summary>
        public static async Task<bool> FfmGenerateTelemetryReport(IUserSettingsProvider settings, IUrbHost host, string devicePath)
        {
            var loc = new FfmReportGenerator(host);
            try
            {
                return await PrintBase(loc, settings, host, devicePath, RS.RcuV2_Current_Values_Map, (path, config, gen) => gen.GenerateTelemetryReport(path, config));
            }
            finally
            {
                try
                {
                    loc.Dispose();
                }
                catch (Exception ex)
                {
                    IoC.Get<IWindowManager>().ShowError(RS.PrintHelper_SaveError, string.Format(RS.PrintHelpe_Doc_Save_Error___0__, RS.RcuV2_Current_Values_Map), ex);
                }
            }
        }
    }
}
