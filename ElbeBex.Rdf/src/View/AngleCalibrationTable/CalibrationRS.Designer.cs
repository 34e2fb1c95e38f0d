using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Resources;
using System.Runtime.CompilerServices;

namespace ElbeBex.Rdf.View.AngleCalibrationTable
{
	[DebuggerNonUserCode]
	[CompilerGenerated]
	[GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
	public class CalibrationRS
	{
		private static ResourceManager resourceMan;

		private static CultureInfo resourceCulture;

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public static ResourceManager ResourceManager
		{
			get
			{
				if (resourceMan == null)
				{
					resourceMan = new ResourceManager("ElbeBex.Rdf.View.AngleCalibrationTable.CalibrationRS", typeof(CalibrationRS).Assembly);
				}
				return resourceMan;
			}
		}

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public static CultureInfo Culture
		{
			get
			{
				return resourceCulture;
			}
			set
			{
				resourceCulture = value;
			}
		}

		public static string CalTableWindowViewModel_ExportToFile_File_Format
		{
			get
			{
				return ResourceManager.GetString("CalTableWindowViewModel_ExportToFile_File_Format", resourceCulture);
			}
		}

		public static string CalTableWindowViewModel_ExportToFile_File_Microsoft_Excel___csv
		{
			get
			{
				return ResourceManager.GetString("CalTableWindowViewModel_ExportToFile_File_Microsoft_Excel___csv", resourceCulture);
			}
		}

		public static string CalTableWindowViewModel_ExportToFile_Select_File_Format
		{
			get
			{
				return ResourceManager.GetString("CalTableWindowViewModel_ExportToFile_Select_File_Format", resourceCulture);
			}
		}

		public static string CalTableWindowViewModel_ExportToFile_Version_1_0
		{
			get
			{
				return ResourceManager.GetString("CalTableWindowViewModel_ExportToFile_Version_1_0", resourceCulture);
			}
		}

		public static string CalTableWindowViewModel_ExportToFile_Version_1_1
		{
			get
			{
				return ResourceManager.GetString("CalTableWindowViewModel_ExportToFile_Version_1_1", resourceCulture);
			}
		}

		public static string CalTableWindowViewModel_ExportToFile_Version_2_0
		{
			get
			{
				return ResourceManager.GetString("CalTableWindowViewModel_ExportToFile_Version_2_0", resourceCulture);
			}
		}

		public static string CalTableWindowViewModel_ExportToFile_Write
		{
			get
			{
				return ResourceManager.GetString("CalTableWindowViewModel_ExportToFile_Write", resourceCulture);
			}
		}

		public static string CalTableWindowViewModel_Init_TablesEditorLoadedError
		{
			get
			{
				return ResourceManager.GetString("CalTableWindowViewModel_Init_TablesEditorLoadedError", resourceCulture);
			}
		}

		public static string CalTableWindowViewModel_MakeNewCalibrationTables_New_Tables
		{
			get
			{
				return ResourceManager.GetString("CalTableWindowViewModel_MakeNewCalibrationTables_New_Tables", resourceCulture);
			}
		}

		public static string CalTableWindowViewModel_OpenDevice_RDF_Version_Not_Support_CalibrationTableRead
		{
			get
			{
				return ResourceManager.GetString("CalTableWindowViewModel_OpenDevice_RDF_Version_Not_Support_CalibrationTableRead", resourceCulture);
			}
		}

		public static string CalTableWindowViewModel_OpenDevice_TablesLoadedError
		{
			get
			{
				return ResourceManager.GetString("CalTableWindowViewModel_OpenDevice_TablesLoadedError", resourceCulture);
			}
		}

		public static string CalTableWindowViewModel_OpenDeviceDialog
		{
			get
			{
				return ResourceManager.GetString("CalTableWindowViewModel_OpenDeviceDialog", resourceCulture);
			}
		}

		public static string CalTableWindowViewModel_ProgressMessage_HasChange
		{
			get
			{
				return ResourceManager.GetString("CalTableWindowViewModel_ProgressMessage_HasChange", resourceCulture);
			}
		}

		public static string CalTableWindowViewModel_ProgressMessage_TableHasChange
		{
			get
			{
				return ResourceManager.GetString("CalTableWindowViewModel_ProgressMessage_TableHasChange", resourceCulture);
			}
		}

		public static string CalTableWindowViewModel_ProgressViewTitle_Read
		{
			get
			{
				return ResourceManager.GetString("CalTableWindowViewModel_ProgressViewTitle_Read", resourceCulture);
			}
		}

		public static string CalTableWindowViewModel_ProgressViewTitle_Save
		{
			get
			{
				return ResourceManager.GetString("CalTableWindowViewModel_ProgressViewTitle_Save", resourceCulture);
			}
		}

		public static string CalTableWindowViewModel_ReadTableMessage
		{
			get
			{
				return ResourceManager.GetString("CalTableWindowViewModel_ReadTableMessage", resourceCulture);
			}
		}

		public static string CalTableWindowViewModel_SaveChangesQuestion
		{
			get
			{
				return ResourceManager.GetString("CalTableWindowViewModel_SaveChangesQuestion", resourceCulture);
			}
		}

		public static string CalTableWindowViewModel_SaveDialog
		{
			get
			{
				return ResourceManager.GetString("CalTableWindowViewModel_SaveDialog", resourceCulture);
			}
		}

		public static string CalTableWindowViewModel_SaveFileDialog
		{
			get
			{
				return ResourceManager.GetString("CalTableWindowViewModel_SaveFileDialog", resourceCulture);
			}
		}

		public static string CalTableWindowViewModel_SaveTablesForFreq
		{
			get
			{
				return ResourceManager.GetString("CalTableWindowViewModel_SaveTablesForFreq", resourceCulture);
			}
		}

		public static string CalTableWindowViewModel_TableReadError
		{
			get
			{
				return ResourceManager.GetString("CalTableWindowViewModel_TableReadError", resourceCulture);
			}
		}

		public static string CalTableWindowViewModel_UpdateTables_PreReading
		{
			get
			{
				return ResourceManager.GetString("CalTableWindowViewModel_UpdateTables_PreReading", resourceCulture);
			}
		}

		public static string CalTableWindowViewModel_WindowTitle_Device_DeviceName
		{
			get
			{
				return ResourceManager.GetString("CalTableWindowViewModel_WindowTitle_Device_DeviceName", resourceCulture);
			}
		}

		public static string CalTableWindowViewModel_WindowTitle_File_FileName
		{
			get
			{
				return ResourceManager.GetString("CalTableWindowViewModel_WindowTitle_File_FileName", resourceCulture);
			}
		}

		public static string CalTableWindowViewModel_WinpdowTitle_CalibrationTables
		{
			get
			{
				return ResourceManager.GetString("CalTableWindowViewModel_WinpdowTitle_CalibrationTables", resourceCulture);
			}
		}

		public static string DataGridTextColumn_Header_FromAircraft
		{
			get
			{
				return ResourceManager.GetString("DataGridTextColumn_Header_FromAircraft", resourceCulture);
			}
		}

		public static string DataGridTextColumn_Header_FromRDF
		{
			get
			{
				return ResourceManager.GetString("DataGridTextColumn_Header_FromRDF", resourceCulture);
			}
		}

		public static string MenuItem_ExportToDevice
		{
			get
			{
				return ResourceManager.GetString("MenuItem_ExportToDevice", resourceCulture);
			}
		}

		public static string MenuItem_ExportToFile
		{
			get
			{
				return ResourceManager.GetString("MenuItem_ExportToFile", resourceCulture);
			}
		}

		public static string MenuItem_File
		{
			get
			{
				return ResourceManager.GetString("MenuItem_File", resourceCulture);
			}
		}

		public static string MenuItem_MakeNewCalibrationTables
		{
			get
			{
				return ResourceManager.GetString("MenuItem_MakeNewCalibrationTables", resourceCulture);
			}
		}

		public static string MenuItem_OpenFile
		{
			get
			{
				return ResourceManager.GetString("MenuItem_OpenFile", resourceCulture);
			}
		}

		public static string MenuItem_SelectDevice
		{
			get
			{
				return ResourceManager.GetString("MenuItem_SelectDevice", resourceCulture);
			}
		}

		public static string SaveAllTables_Content_Buttom
		{
			get
			{
				return ResourceManager.GetString("SaveAllTables_Content_Buttom", resourceCulture);
			}
		}

		public static string TestToolLink_TestToolLink_CalibrationTableEditor
		{
			get
			{
				return ResourceManager.GetString("TestToolLink_TestToolLink_CalibrationTableEditor", resourceCulture);
			}
		}

		public static string TextBlock_Text_Frequency
		{
			get
			{
				return ResourceManager.GetString("TextBlock_Text_Frequency", resourceCulture);
			}
		}

		public static string UpdateAllTables_Content_Buttom
		{
			get
			{
				return ResourceManager.GetString("UpdateAllTables_Content_Buttom", resourceCulture);
			}
		}

		internal CalibrationRS()
		{
		}
	}
}
