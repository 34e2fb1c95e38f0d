using System;
using System.Collections.Generic;
using System.Linq;
using Net.Services.ASCD;
using Tormeno.Net.Desc;

namespace Net.Services.Mds
{
  /// <summary>
  /// One field of an ARINC-429 word as the word's description lays it out; setting its value
  /// writes it into the word.
  /// </summary>
  public class Field
  {
    private readonly IntegerInstance _item;

    internal Field(BitfieldTypeItem type, IntegerInstance item)
    {
      _item = item;
      Name = type.Name;
      Title = string.IsNullOrEmpty(type.Title) ? type.Name : type.Title;
      AssocEnum = type.AssocEnum?.Elements.Select(a => new KeyValuePair<int, string>((int)a.Value,
        string.IsNullOrEmpty(a.Title) ? a.Name : a.Title)).ToList();
    }

    public string Name { get; }

    public string Title { get; }

    /// <summary>The values the field may take (key, title), or null for a number.</summary>
    public IEnumerable<KeyValuePair<int, string>> AssocEnum { get; }

    public long Value
    {
      get { return _item.IntegerValue; }
      set { _item.IntegerValue = value; }
    }
  }

  /// <summary>
  /// Any ARINC-429 word, edited field by field: the word of a label the ASCD describes
  /// (BArincWordNNN, NNN the octal label) is shown with its fields, any other as label and data.
  /// </summary>
  public class ArincWord
  {
    public ArincWord(int address, iDeviceLibrary lib) : this((long)address, lib)
    {
    }

    public ArincWord(long address, iDeviceLibrary lib)
    {
      Instance = Layout((int)address, lib);
      Instance.getItem(Instance.Type.BitfieldItems.First().Name).Value = address & 0xFF;
    }

    public ArincWord(BArincWordCustom word, iDeviceLibrary lib)
    {
      var custom = (BitfieldInstance)word.GetInstance();
      Instance = Layout((int)(custom.BitfieldValue & 0xFF), lib);
      Instance.BitfieldValue = custom.BitfieldValue;
    }

    private static BitfieldInstance Layout(int address, iDeviceLibrary lib)
    {
      var type = DescType.FindType(lib, AscdDescription.Vid, "BArincWord" + Convert.ToString(address, 8).PadLeft(3, '0'))
        ?? DescType.FindType(lib, AscdDescription.Vid, BArincWordCustom.TypeName);
      return (BitfieldInstance)Tormeno.Net.Desc.Instance.create(type);
    }

    public BitfieldInstance Instance { get; }

    public int Address => (int)(Instance.BitfieldValue & 0xFF);

    public long Data => Arinc429.DataOf(Instance.BitfieldValue);

    public string Title => "Слово " + Convert.ToString(Address, 8).PadLeft(3, '0');

    /// <summary>The word's fields after its label.</summary>
    public IEnumerable<Field> Items => Instance.Type.BitfieldItems.Skip(1)
      .Select(a => new Field(a, (IntegerInstance)Instance.getItem(a.Name))).ToList();
  }
}
