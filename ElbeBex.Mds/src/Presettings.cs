/*
 * Extension methods that bring instruments into known states or send single ARINC words, reporting
 * steps through a ProgressCallback that falls back to a no-op. The presetting methods make their
 * device calls in a fixed order with rising progress fractions. When one of them fails, it reports
 * the exception message at 1 and then rethrows, so callers both see the text and get the failure.
 * The three word senders build an SArincWordCustomPacket from the given word and channel with
 * Period 250. They differ only in their Send and TypeSend values and their message, and hand the
 * packet's instance to SendCustomArincWords.
 */
using System;
using System.Threading.Tasks;
using CommonKit;
using Tormeno.Net;
using Tormeno.Net.Desc;
using Net;
using Net.Services.ASCD;
using Net.Services.Gspn1.Cuba;
using Net.Services.Mds;
using ElbeBex.Mds.Drivers;
using ElbeBex.UrbNet;

namespace ElbeBex.Mds
{
    public static class Presettings
    {
        /// <summary>
        /// Shared no-op callback substituted when a caller passes null, so every progress call
        /// below can run without a null check.
        /// </summary>
        private static readonly ProgressCallback DefaultProgress = (message, p) => { };

        /// <summary>
        /// Order: default settings, then RF output off, then the beacon type set to Откл; an empty
        /// message at 1 marks completion.
        /// </summary>
        public static async Task GeneratorPresetting(this IGspn1 generator, ProgressCallback progress = null)
        {
            progress = progress ?? DefaultProgress;

            try
            {
                // The fractions 0.25, 0.5 and 0.75 precede the three device calls, and 1 follows
                // them.
                progress("Применение настроек по умолчанию для ГСПН-1", 0.25);
                await generator.SetDefaultSettings();

                progress("Отключение ВЧ-выход ГСПН-1", 0.5);
                // A PowerOff failure whose result code is Unknown is swallowed so
                // presetting can go on; any other result code is rethrown.
                try
                {
                    await generator.PowerOff();
                }
                catch (FailException ex)
                {
                    if (!ex.ResultCode.Unknown)
                        throw;
                }

                progress("Перевод коммутации генератора в состояние «Отключено» ...", 0.75);
                await generator.SetBeaconType(CurrDevTypeEnum.Откл);

                progress(string.Empty, 1);
            }
            catch (Exception exception)
            {
                progress(exception.Message, 1);
                throw;
            }
        }

        /// <summary>
        /// Applies the oscilloscope's defaults after announcing the vendor and model from its
        /// DeviceInfo; progress goes from 0.4 straight to 1.
        /// </summary>
        public static async Task OscilloscopePresetting(this TektronixDriver oscilloscope, ProgressCallback progress = null)
        {
            progress = progress ?? DefaultProgress;

            try
            {
                progress(string.Format("Применение настроек по умолчанию для {0}, {1}", 
                    oscilloscope.DeviceInfo.Vendor,
                    oscilloscope.DeviceInfo.Model), 0.4);
                await oscilloscope.SetDefaultSettings();

                progress(string.Empty, 1);
            }
            catch (Exception exception)
            {
                progress(exception.Message, 1);
                throw;
            }
        }

        /// <summary>
        /// Powers the block off before disabling ILS and then VOR commutation. On success it
        /// reports nothing at 1; its last report is an empty message at 0.8.
        /// </summary>
        public static async Task AscdPresetting(this IMds ascd, ProgressCallback progress = null)
        {
            progress = progress ?? DefaultProgress;

            try
            {
                progress("Отключение питание на блоке...", 0.3);
                await ascd.Power(ESwitchEnum.Disconnected);

                progress("Перевод аналоговой коммутации в состояние «Отключено» ...", 0.5);
                await ascd.SetIlsCommutation(EIlsCommutationEnum.Disable);

                progress(string.Empty, 0.8);
                await ascd.SetVorCommutation(EVorCommutationEnum.Disable);

            }
            catch (Exception exception)
            {
                progress(exception.Message, 1);
                throw;
            }
        }

        /// <summary>
        /// Reports each chosen value as a message-only progress call, then sends one selector
        /// update: the given input and kit, control off, RPM ban off and Approach sensitivity. This
        /// method has no catch, so errors reach the caller without a progress report.
        /// </summary>
        public static async Task AcsdSetVorOutputSelector(this IMds ascd, EInputSelectionEnum inputSelection, EKitOutputEnum kit, ProgressCallback progress = null)
        {
            progress = progress ?? DefaultProgress;

            progress("Установка значений VOR");
            progress(string.Format("Выбор входа БРП: {0}.", inputSelection.GetDisplayName()));

            progress("Запрет РПМ: Выкл.");

            progress("Контроль: Выкл.");

            progress(string.Format("Комплект: {0}.", kit.GetDisplayName()));

            progress("Чувствительность РПМ: Посадка");

            await ascd.SetVorOutputSelector(a =>
            {
                a.InputSelection = inputSelection;
                a.Kit = kit;
                a.Control = EControlEnum.Off;
                a.RpmBan = ERpmBanEnum.Off;
                a.RpmSensitivity = ERpmSensitivityEnum.Approach;
            });
        }

        /// <summary>
        /// Reports a message for the detected block set and returns that value. A value outside the
        /// five handled cases throws ArgumentOutOfRangeException, which the catch below reports and
        /// rethrows.
        /// </summary>
        public static async Task<EConnectedBlocksEnum> AscdConnectedBlocks(this IMds ascd, ProgressCallback progress = null)
        {
            progress = progress ?? DefaultProgress;

            try
            {
                progress("Проверка подключенных блоков", 0);
                var result = await ascd.ConnectedBlocks();

                switch (result)
                {
                    case EConnectedBlocksEnum.Unknown:
                        progress("Не удалось распознать подключенный блок", 1);
                        break;
                    case EConnectedBlocksEnum.Ils:
                        progress("Подключен блок ILS", 1);
                        break;
                    case EConnectedBlocksEnum.Vor:
                        progress("Подключен блок VOR", 1);
                        break;
                    case EConnectedBlocksEnum.IlsAndVor:
                        progress("Подключены блоки ILS и VOR", 1);
                        break;
                    case EConnectedBlocksEnum.Disconnected:
                        progress("Нет подключенных блоков", 1);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
                return result;
            }
            catch (Exception exception)
            {
                progress(exception.Message, 1);
                throw;
            }
        }

        /// <summary>
        /// Cyclic start uses Param.Send Normal with TypeSend Single. The address is shown in octal
        /// and padded to three digits, so address 8 prints as 010 and 255 as 377.
        /// </summary>
        public static async Task AscdStartCyclicSending(this IMds ascd, iDeviceLibrary lib, IArincWord word, EArincChannelEnum channel, ProgressCallback progress = null)
        {
            var packet = new SArincWordCustomPacket(lib);
            packet.Param.Send = ESendEnum.Normal;
            packet.Param.Channel = channel;
            packet.Param.Period = 250;
            packet.TypeSend = EArincTypeSendEnum.Single;
            packet.Word.Address = word.Address;
            packet.Word.Data = word.Data;

            progress = progress ?? DefaultProgress;
            // word.SourceId only supplies the recipient name in the message; it is not written
            // into the packet.
            progress(string.Format("АСКД. Запуск циклической отправки слова {0}₈ в '{1}'. Получатель: '{2}'", Convert.ToString(word.Address, 8).PadLeft(3, '0'), channel.GetDisplayName(), word.SourceId.GetDisplayName()));
            await ascd.SendCustomArincWords(a => a.Packet.GetInstance().copyFrom(packet.GetInstance()));
        }

        /// <summary>
        /// Single sending swaps the cyclic start's values: Param.Send is Single and TypeSend is
        /// Normal.
        /// </summary>
        public static async Task AscdSingleSending(this IMds ascd, iDeviceLibrary lib, IArincWord word, EArincChannelEnum channel, ProgressCallback progress = null)
        {
            var packet = new SArincWordCustomPacket(lib);
            packet.Param.Send = ESendEnum.Single;
            packet.Param.Channel = channel;
            packet.Param.Period = 250;
            packet.TypeSend = EArincTypeSendEnum.Normal;
            packet.Word.Address = word.Address;
            packet.Word.Data = word.Data;

            progress = progress ?? DefaultProgress;
            progress(string.Format("АСКД. Одиночная отправка слова {0}₈ в '{1}'. Получатель: '{2}'", Convert.ToString(word.Address, 8).PadLeft(3, '0'), channel.GetDisplayName(), word.SourceId.GetDisplayName()));
            await ascd.SendCustomArincWords(a => a.Packet.GetInstance().copyFrom(packet.GetInstance()));
        }

        /// <summary>
        /// Stopping sets both Param.Send and TypeSend to Single; apart from the message, that
        /// pairing is the only difference from the two senders above.
        /// </summary>
        public static async Task AscdStopCyclicSending(this IMds ascd, iDeviceLibrary lib, IArincWord word, EArincChannelEnum channel, ProgressCallback progress = null)
        {
            var packet = new SArincWordCustomPacket(lib);
            packet.Param.Send = ESendEnum.Single;
            packet.Param.Period = 250;
            packet.Param.Channel = channel;
            packet.TypeSend = EArincTypeSendEnum.Single;
            packet.Word.Address = word.Address;
            packet.Word.Data = word.Data;

            progress = progress ?? DefaultProgress;
            progress(string.Format("АСКД. Остановка циклической отправки слова {0}₈ в {1}. Получатель: '{2}'", Convert.ToString(word.Address, 8).PadLeft(3, '0'), channel.GetDisplayName(), word.SourceId.GetDisplayName()));
            await ascd.SendCustomArincWords(a => a.Packet.GetInstance().copyFrom(packet.GetInstance()));
        }
    }
}
