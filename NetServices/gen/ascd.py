#!/usr/bin/env python3
import sys, os
sys.path.insert(0, os.path.dirname(__file__))
from desc_gen import *

root = os.path.join(os.path.dirname(__file__), '..', '..')
enums = enums_from_cs(os.path.join(root, 'NetServices/src/Mds/AscdEnums.cs'))

def bnr(name, data):  # ARINC-429 word: label, SDI, data (bits 11-29), SSM, parity
    return (name, True, [('I', 'Label', 8), ('E', 'SourceID', 'ESourceIDEnum', 2)] + data +
            [('E', 'Ssm', 'ESsmBNREnum', 2), ('I', 'Parity', 1)])
def bcd(name, data):
    return (name, True, [('I', 'Label', 8), ('E', 'SourceID', 'ESourceIDEnum', 2)] + data +
            [('E', 'Ssm', 'ESsmBCDEnum', 2), ('I', 'Parity', 1)])

words_vor = ['005', '024', '027', '034', '100', '110', '222']
words_ils = ['017', '033', '105', '173', '174']
T = [
    ('BVorOutputSelector', True, [('E', 'InputSelection', 'EInputSelectionEnum', 4), ('E', 'Kit', 'EKitOutputEnum', 2),
        ('E', 'Control', 'EControlEnum', 4), ('E', 'RpmBan', 'ERpmBanEnum', 2), ('E', 'RpmSensitivity', 'ERpmSensitivityEnum', 2),
        ('E', 'AfumCorrect', 'EAfumStateEnum', 2)]),
    ('BIlsOutputSelector', True, [('E', 'InputSelection', 'EInputSelectionEnum', 4), ('E', 'Kit', 'EKitOutputEnum', 2),
        ('E', 'Control', 'EControlEnum', 4), ('E', 'PcBan', 'EPkBanEnum', 2), ('B', 'ManagementDataG', 1), ('B', 'ManagementDataK', 1)]),
    ('BIlsVorServiceability', True, [('B', 'Bit%d' % i, 1) for i in range(8)]),
    ('SVorModulation', False, [('E', 'Modulation400Hz', 'EModulationTypeEnum'), ('E', 'Modulation1300Hz', 'EModulationTypeEnum'),
        ('E', 'Modulation3000Hz', 'EModulationTypeEnum')]),
    ('SVorOther', False, [('B', 'PchOn'), ('B', 'SchkReady'), ('B', 'ArumReady')]),
    ('SVorInputIndicator', False, [('S', 'Modulation', 'SVorModulation'), ('S', 'Other', 'SVorOther'),
        ('S', 'Serviceability', 'BIlsVorServiceability')]),
    ('SIlsOther', False, [('B', n) for n in ['PchOn', 'Poodg', 'Poodk', 'Prodg', 'Prodk', 'SchgReady', 'SchkReady']]),
    ('SIlsInputIndicator', False, [('S', 'Other', 'SIlsOther'), ('S', 'Serviceability', 'BIlsVorServiceability')]),
    ('SInputResults', False, [('E', n, 'ETestResultEnum') for n in ['ILS_INPUT_POODG', 'ILS_INPUT_POODK', 'ILS_INPUT_PRODG',
        'ILS_INPUT_PRODK', 'ILS_INPUT_SCHG_READY'] + ['ILS_VOR_INPUT_%dP' % i for i in range(8)] + ['ILS_VOR_INPUT_PCH_ON',
        'ILS_VOR_INPUT_SCHK_READY', 'VOR_INPUT_400Hz', 'VOR_INPUT_1300Hz', 'VOR_INPUT_3000Hz', 'VOR_INPUT_AFU_CORRECT', 'VOR_INPUT_ARUM_READY']]),
    ('SOutputResults', False, [('E', n, 'ETestResultEnum') for n in ['ILS_OUTPUT_CDG', 'ILS_OUTPUT_CDK', 'ILS_OUTPUT_FPK',
        'ILS_VOR_OUTPUT_CONTROL', 'ILS_VOR_OUTPUT_INPUT_SELECTION', 'ILS_VOR_OUTPUT_SET_20', 'ILS_VOR_OUTPUT_SET_21',
        'VOR_OUTPUT_CTRL_GEN_ON', 'VOR_OUTPUT_RPM_BAN', 'VOR_OUTPUT_RPM_SENSITIVITY']]),
    ('SArincResults', False, [('E', 'ARINC_CHANNEL1', 'ETestResultEnum'), ('E', 'ARINC_CHANNEL2', 'ETestResultEnum')]),
    ('SAdcResult', False, [('E', 'ADC_CHANNEL1', 'ETestResultEnum')]),
    ('STestResults', False, [('S', 'InputResults', 'SInputResults'), ('S', 'OutputResults', 'SOutputResults'),
        ('S', 'ArincResults', 'SArincResults'), ('S', 'AdcResult', 'SAdcResult')]),
    bnr('BArincWord005', [('I', 'AzimutOffset', 19)]),
    bcd('BArincWord017', [('I', 'Direction', 19)]),
    bcd('BArincWord024', [('I', 'Direction', 19)]),
    bcd('BArincWord027', [('I', 'Direction', 19)]),
    bcd('BArincWord033', [('I', 'Frequency', 16), ('E', 'WorkMode', 'EIlsWorkModeEnum', 2), ('E', 'LandingGear', 'ELandingGearEnum', 1)]),
    bcd('BArincWord034', [('I', 'Frequency', 16), ('E', 'AfuVORfailure', 'EAfuVorStateEnum', 1), ('E', 'Direction', 'EDirectionEnum', 1), ('I', 'Spare', 1)]),
    bnr('BArincWord100', [('I', 'BinaryAngle', 19)]),
    bnr('BArincWord105', [('I', 'BinaryAngle', 18), ('E', 'Sign', 'ESignEnum', 1)]),
    bnr('BArincWord110', [('I', 'BinaryAngle', 19)]),
    bnr('BArincWord173', [('I', 'BinaryDDM', 19)]),
    bnr('BArincWord174', [('I', 'BinaryDDM', 19)]),
    bnr('BArincWord222', [('I', 'BinaryAngle', 16), ('E', 'SpanMarker', 'ESpanMarkerEnum', 3)]),
    ('BArincWordCustom', True, [('I', 'Address', 8), ('I', 'Data', 24)]),
]
for w in words_vor + words_ils:
    f = [('S', 'Word', 'BArincWord' + w)]
    if w == '222': f.append(('I', 'Validity'))
    T.append(('SArincWord' + w, False, f))
T += [
    ('SArincWordsVOR', False, [('S', 'Word' + w, 'SArincWord' + w) for w in words_vor]),
    ('SArincWordsILS', False, [('S', 'Word' + w, 'SArincWord' + w) for w in words_ils]),
    ('SArincChannelsVOR', False, [('S', 'Channel1', 'SArincWordsVOR'), ('S', 'Channel2', 'SArincWordsVOR')]),
    ('SArincChannelsILS', False, [('S', 'Channel1', 'SArincWordsILS'), ('S', 'Channel2', 'SArincWordsILS')]),
    # Statistics counters are u32: a reply is one frame (256 bytes of data), which both channels'
    # statistics of all words fill only so.
    ('SIntervalStatistics', False, [('I', 'Exist', 'u32'), ('I', 'LastValue', 'u32'), ('I', 'MinValue', 'u32'), ('I', 'MaxValue', 'u32')]),
    ('SArincWordIntervalStatisticsVOR', False, [('S', 'Word' + w, 'SIntervalStatistics') for w in words_vor]),
    ('SArincWordIntervalStatisticsILS', False, [('S', 'Word' + w, 'SIntervalStatistics') for w in words_ils]),
    ('SArincChannelsWordIntervalStatisticsVOR', False, [('S', 'Channel1', 'SArincWordIntervalStatisticsVOR'), ('S', 'Channel2', 'SArincWordIntervalStatisticsVOR')]),
    ('SArincChannelsWordIntervalStatisticsILS', False, [('S', 'Channel1', 'SArincWordIntervalStatisticsILS'), ('S', 'Channel2', 'SArincWordIntervalStatisticsILS')]),
    ('SValueStatistics', False, [('R', 'MinValue'), ('R', 'MaxValue')]),
    ('SArincWordValueStatistics', False, [('S', 'Word' + w, 'SValueStatistics') for w in ['005', '173', '174', '222']]),
    ('SArincChannelsWordValueStatistics', False, [('S', 'Channel1', 'SArincWordValueStatistics'), ('S', 'Channel2', 'SArincWordValueStatistics')]),
    ('SArincNumberWordStats', False, [('I', 'NumberInput', 'u32'), ('I', 'NumberOutput', 'u32')]),
    ('SArincChannelTransferStatsVor', False, [('S', 'Word' + w, 'SArincNumberWordStats') for w in words_vor]),
    ('SArincChannelTransferStatsLoc', False, [('S', 'Word' + w, 'SArincNumberWordStats') for w in words_ils]),
    ('SArincTransferStatisticVor', False, [('S', 'Channel1', 'SArincChannelTransferStatsVor'), ('S', 'Channel2', 'SArincChannelTransferStatsVor')]),
    ('SArincTransferStatisticLoc', False, [('S', 'Channel1', 'SArincChannelTransferStatsLoc'), ('S', 'Channel2', 'SArincChannelTransferStatsLoc')]),
    ('SArincTransferStatistic', False, [('S', 'Loc', 'SArincTransferStatisticLoc'), ('S', 'Vor', 'SArincTransferStatisticVor')]),
    ('SArincTechStats', False, [('I', 'Received'), ('I', 'Errors'), ('R', 'PercentError')]),
    ('SArincTechStatsChannels', False, [('S', 'Channel1', 'SArincTechStats'), ('S', 'Channel2', 'SArincTechStats')]),
    ('SArincWordSendParam', False, [('E', 'Channel', 'EArincChannelEnum'), ('I', 'Period'), ('E', 'Send', 'ESendEnum')]),
    ('SArincWord', False, [('I', 'Address'), ('I', 'Data')]),
    ('SArincWordCustomPacket', False, [('S', 'Param', 'SArincWordSendParam'), ('E', 'TypeSend', 'EArincTypeSendEnum'), ('S', 'Word', 'BArincWordCustom')]),
    ('SArincSingleWordWithDelay', False, [('I', 'Delay'), ('S', 'Word', 'BArincWordCustom')]),
    # NextWords, a variable-length array of SArincWordsWithDelay, is added to the description below
    # (its wrapper is in AscdTypes.Partial.cs).
    ('SArincBlockCommand', False, [('E', 'Channel', 'EArincChannelEnum'), ('S', 'FirstWord', 'BArincWordCustom')]),
    ('SArincPacket', False, [('I', 'Address'), ('I', 'Channel'), ('I', 'Data'), ('I', 'Time')]),
    ('SSendCustomArincWords', False, [('S', 'Packet', 'SArincWordCustomPacket')]),
    ('SBlockCommandSend', False, [('S', 'BlockCommand', 'SArincBlockCommand')]),
]

cs = ['// Generated by NetServices/gen/ascd.py from the same list as uddb/ASCD.dev: the data types of the',
      '// ASCD device, each property reading and writing the item of that name.',
      'using Tormeno.Net.Desc;', '', 'namespace Net.Services.ASCD', '{']
for name, bf, fields in T:
    cs.append(wrapper_cs(name, fields, 'AscdDescription.Vid', bf))
    cs.append('')
cs.append('}')
open(os.path.join(root, 'NetServices/src/Mds/AscdTypes.cs'), 'w', encoding='utf-8').write('\n'.join(cs) + '\n')

body = ''.join(uddb_enum(n, items) for n, items in enums) + ''.join(uddb_type(n, f, bf, None) for n, bf, f in T)
body = body.replace('    struct SArincBlockCommand\n', '    array SArincSingleWordWithDelay SArincWordsWithDelay[0]\n    struct SArincBlockCommand\n', 1)
body = body.replace('        item BArincWordCustom FirstWord\n', '        item BArincWordCustom FirstWord\n        item SArincWordsWithDelay NextWords\n', 1)
gen = os.path.dirname(__file__)
open(os.path.join(root, 'uddb/ASCD.dev'), 'w', encoding='utf-8').write(open(os.path.join(gen, 'ASCD.head')).read() + body + open(os.path.join(gen, 'ASCD.tail')).read())
