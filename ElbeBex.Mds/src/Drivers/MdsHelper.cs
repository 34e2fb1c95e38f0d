/*
 * Extension methods on an IMds driver that perform single hardware actions and report each step
 * through a progress callback. The power methods read the current power direction first, send a
 * switch command only when a change is needed, and wait a fixed settling delay after a successful
 * change. The selector methods read the current output selector, change one or two fields, report
 * the new value, then write the whole modified selector back, so the other fields keep the values
 * just read. The word methods forward each ARINC word to Presettings in turn, awaiting each one
 * before starting the next.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CommonKit;
using Tormeno.Net.Desc;
using Net.Services;
using Net.Services.ASCD;
using Net.Services.Mds;
using NLog;
using ElbeBex.Guid;
using ElbeBex.UrbNet;

namespace ElbeBex.Mds.Drivers
{
    public static class MdsHelper
    {
        /// <summary>
        /// Возвращает серийный номер мультимодульного шасси(двух прибо COM УПСФ-734)
        /// </summary>
        public static async Task<string> GetSerialNumber(this IMds driver)
        {
            // Opens a URB module on the driver's virtual path just to read its ID property, then
            // disposes it before returning.
            var um = await UrbNetHelper.CreateAndInitUrb(UrbNetService.Instance, driver.VirtualPath, "URB");
            var unitnum = await um.Property("ID").Read<UrbGuid>();
            // The serial is the year followed by the number left-padded with zeros to three
            // digits: Year 21 and Number 7 give "21007". PadLeft never truncates, so Number 1234
            // gives "211234".
            var result = unitnum.Year + unitnum.Number.ToString().PadLeft(3, '0');
            await um.DisposeAsync();
            return result;
        }

        /// <summary>
        /// Делает попытку включить питание шасси.
        /// В случае ошибки прерывает процедуру методом исключений.
        /// </summary>
        /// <returns>true - питание включено или уже было включено, false - ошибка</returns>
        public static async Task<bool> PowerOn(this IMds driver, ProgressCallback progress)
        {
            try
            {
                // The current direction decides whether a command is sent at all; the enable
                // command is issued only in the default branch.
                var direction = await driver.GetPowerDirection();
                switch (direction)
                {
                    // Power already on side A or B counts as success, with no command and no
                    // message.
                    case EPowerDirectionEnum.A:
                    case EPowerDirectionEnum.B:
                        return true;
                    // Error is not retried. It is reported as the state where both blocks are
                    // installed or both are absent, and false is returned.
                    case EPowerDirectionEnum.Error:
                        progress("АСКД. Запрет подачи питания шасси (установлено оба блока или оба блока отсутствуют)");
                        return false;
                    // Covers Disabled and any other value. The enable command returns the
                    // direction that resulted, and that value alone decides the result.
                    default:
                        EPowerDirectionEnum dir = await driver.Power(ESwitchEnum.Enabled);
                        if (dir == EPowerDirectionEnum.B || dir == EPowerDirectionEnum.A)
                        {
                            progress($"АСКД. Включено питание 115 В. шасси {dir.GetDisplayName()}");                           
                            progress("Ожидание 5 сек.");                      
                            // The 5-second wait happens only after power was actually switched on,
                            // so callers continue only once the chassis has had time to settle.
                            await Task.Delay(5000);
                        }
                        else
                            progress("АСКД. Не удалось включить питание шасси.");
                        return dir == EPowerDirectionEnum.A || dir == EPowerDirectionEnum.B;
                }
            }
            catch (Exception ex)
            {
                progress($"АСКД. Ошибка влючения питания. {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Отключает питание 115 В. шасси
        /// </summary>
        /// <returns>true - питание выключено или уже было выключено, false - не удалось выключить питание.</returns>
        public static async Task<bool> PowerOff(this IMds driver, ProgressCallback progress)
        {
            try
            {
                var direction = await driver.GetPowerDirection();
                // Disabled and Error both count as already off, so true is returned without
                // sending a command.
                if (direction == EPowerDirectionEnum.Disabled || direction == EPowerDirectionEnum.Error)
                {
                    return true;
                }

                EPowerDirectionEnum dir = await driver.Power(ESwitchEnum.Disabled);
                // Disabled leads to a report and a 3-second settling wait. A or B means power is
                // still on and is reported as a failure. Any other value passes without a message.
                switch (dir)
                {
                    case EPowerDirectionEnum.Disabled:
                        progress($"АСКД. Отключено питание 115 В шасси {direction.GetDisplayName()}");
                        progress("Ожидание 3 сек.");
                        await Task.Delay(3000);
                        break;
                    case EPowerDirectionEnum.A:
                    case EPowerDirectionEnum.B:
                        progress($"АСКД. Не удалось отключить питание шасси {dir.GetDisplayName()}");
                        break;
                }
                // Error returned after the disable command also counts as success, the same rule
                // as the pre-check above.
                return dir == EPowerDirectionEnum.Disabled || dir == EPowerDirectionEnum.Error;
            }
            catch (Exception ex)
            {
                progress($"АСКД. Ошибка влючения питания. {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Устанавливает вход бпр1 или бпр2 без перехода в состояние</summary>
        public static async Task SetRruInput(this IMds driver, EInputSelectionEnum input, ProgressCallback progress)
        {
            // Reading first means the write below carries the current Kit and Control values
            // unchanged, with only the input selection altered.
            var selector = await driver.GetVorOutputSelector();
            selector.InputSelection = input;
            progress($"АСКД. Установка параметра 'Выбор входа БРП' в состояние '{selector.InputSelectionGetInstance().GetBitfieldStringValue()}'");
            // The setter receives a delegate that copies the whole locally modified selector into
            // the instance it supplies.
            await driver.SetVorOutputSelector(a => a.GetInstance().copyFrom(selector.GetInstance()));
        }

        /// <summary>
        /// Устанавливает вход бпр1 или бпр2 и переходит в состояние БРП.
        /// </summary>
        public static async Task SetRruKit(this IMds driver, EKitOutputEnum kit, ProgressCallback progress)
        {
            // Same read-modify-write as SetRruInput, but only the Kit field is changed.
            var selector = await driver.GetVorOutputSelector();
            selector.Kit = kit;
            progress($"АСКД. Перевод БРП в режим {selector.KitGetInstance().GetBitfieldStringValue()}");
            await driver.SetVorOutputSelector(a => a.GetInstance().copyFrom(selector.GetInstance()));
        }

        /// <summary>
        /// Changes input and kit together and writes once, so the device never holds a mix of the
        /// new input and the old kit.
        /// </summary>
        public static async Task SetRruKitAndInput(this IMds driver, EInputSelectionEnum input, EKitOutputEnum kit, ProgressCallback progress)
        {
            var selector = await driver.GetVorOutputSelector();
            selector.InputSelection = input;
            selector.Kit = kit;
            progress($"АСКД. Установка параметра 'Выбор входа БРП' в состояние '{selector.InputSelectionGetInstance().GetBitfieldStringValue()}'");
            progress($"АСКД. Перевод БРП в режим {selector.KitGetInstance().GetBitfieldStringValue()}");
            await driver.SetVorOutputSelector(a => a.GetInstance().copyFrom(selector.GetInstance()));
        }

        /// <summary>
        /// Reports the requested generator switching, then forwards the value unchanged to the
        /// driver's own method of the same name.
        /// </summary>
        public static async Task SetGeneratorCommutation(this IMds driver, EGeneratorCommutationEnum comm, ProgressCallback progress)
        {
            progress($"АСКД. Коммутация генератора: '{comm.GetDisplayName()}'");
            await driver.SetGeneratorCommutation(comm);
        }

        public static async Task SetOscilloscopeVor(this IMds driver, EVorCommutationEnum comm, ProgressCallback progress)
        {
            progress($"АСКД. Коммутация осциллографа: '{comm.GetDisplayName()}'");
            await driver.SetVorCommutation(comm);
        }
        /// <summary>
        /// Like SetOscilloscopeVor, but the value goes to the ILS switching setter.
        /// </summary>
        public static async Task SetOscilloscopeIls(this IMds driver, EIlsCommutationEnum comm, ProgressCallback progress)
        {
            progress($"АСКД. Коммутация осциллографа: '{comm.GetDisplayName()}'");
            await driver.SetIlsCommutation(comm);
        }

        public static async Task SetRruControlDiscrete(this IMds driver, EControlEnum control, ProgressCallback progress = null)
        {
            // A null callback is replaced with a no-op taking two arguments, so the calls below
            // never need a null check.
            progress = progress ?? ((m,d)=> {});
            var blocks = await driver.ConnectedBlocks();
            // Only Ils and Vor are dispatched. Any other connected-block value does nothing and
            // reports nothing.
            switch (blocks)
            {
                case EConnectedBlocksEnum.Ils:
                    await driver.SetRruControlDiscreteIls(control, progress);
                    break;
                case EConnectedBlocksEnum.Vor:
                    await driver.SetRruControlDiscreteVor(control, progress);
                    break;
            }
        }

        public static async Task SetRruControlDiscreteVor(this IMds driver, EControlEnum control, ProgressCallback progress = null)
        {
            progress = progress ?? ((m, d) => { });
            var selector = await driver.GetVorOutputSelector();
            // When the requested Control value is already set, the state is still reported but
            // nothing is written to the device.
            if (selector.Control == control)
            {
                progress($"АСКД. Дискретный сигнал 'Контроль': {selector.ControlGetInstance().GetBitfieldStringValue()}");
            }
            else
            {
                selector.Control = control;
                progress($"АСКД. Дискретный сигнал 'Контроль': {selector.ControlGetInstance().GetBitfieldStringValue()}");
                await driver.SetVorOutputSelector(a => a.GetInstance().copyFrom(selector.GetInstance()));
            }
        }

        public static async Task SetRruControlDiscreteIls(this IMds driver, EControlEnum control, ProgressCallback progress = null)
        {
            progress = progress ?? ((m, d) => { });
            // Uses the ILS output selector, but the skip-if-unchanged logic is the same as in the
            // VOR method.
            var selector = await driver.GetIlsOutputSelector();
            if (selector.Control == control)
            {
                progress($"АСКД. Дискретный сигнал 'Контроль': {selector.ControlGetInstance().GetBitfieldStringValue()}");
            }
            else
            {
                selector.Control = control;
                progress($"АСКД. Дискретный сигнал 'Контроль': {selector.ControlGetInstance().GetBitfieldStringValue()}");
                await driver.SetIlsOutputSelector(a => a.GetInstance().copyFrom(selector.GetInstance()));
            }
        }

        /// <summary>
        /// Words are started one after another in enumeration order. An exception ends the loop, so
        /// the remaining words are not started.
        /// </summary>
        public static async Task StartCyclicSendingWords(this IMds driver, EArincChannelEnum channel, IEnumerable<IArincWord> words, iDeviceLibrary lib, ProgressCallback progress)
        {
            foreach (IArincWord word in words)
            {
                await Presettings.AscdStartCyclicSending(driver, lib, word, channel, progress);
            }
        }

        /// <summary>
        /// Stops words in enumeration order. As when starting, a failure leaves the remaining words
        /// still sending cyclically.
        /// </summary>
        public static async Task StopCyclicSendingWords(this IMds driver, EArincChannelEnum channel, IEnumerable<IArincWord> words, iDeviceLibrary lib, ProgressCallback progress)
        {
            foreach (IArincWord word in words)
            {
                await Presettings.AscdStopCyclicSending(driver, lib, word, channel, progress);
            }
        }
        /// <summary>
        /// Each word is sent once, in enumeration order, through the same sequential loop as the
        /// cyclic methods.
        /// </summary>
        public static async Task SingleSendingWords(this IMds driver, EArincChannelEnum channel, IEnumerable<IArincWord> words, iDeviceLibrary lib, ProgressCallback progress)
        {
            foreach (IArincWord word in words)
            {
                await Presettings.AscdSingleSending(driver, lib, word, channel, progress);
            }
        }
    }
}
