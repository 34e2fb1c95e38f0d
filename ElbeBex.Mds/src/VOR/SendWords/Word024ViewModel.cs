/*
 * Edits ARINC word 024 for sending. A single text field shows the word's Azimuth, and input that
 * parses is written back into the word. The fields are refreshed after each change.
 */
using System;
using System.Collections.Generic;
using Caliburn.Micro;
using Tormeno.Net.Desc;
using Net.Services.ASCD;
using Net.Services.Mds;

namespace ElbeBex.Mds.VOR.SendWords
{
	public class Word024ViewModel : WordBaseViewModel<BArincWord024>
	{
		public Word024ViewModel(IMds driver, iDeviceLibrary lib, bool isEmptyDisplayName = false) : base(new ArincWord024(lib), driver, lib)
		{
			// With isEmptyDisplayName the base title is cleared. Otherwise the word's name is
			// appended to it.
			if (isEmptyDisplayName)
			{
				DisplayName = null;
			}
			else
			{
				DisplayName += ". Азимут заданный №1 (ДДК)";
			}
		}

		protected override IEnumerable<IScreen> GetWordFields()
		{
			var azimuth = new TextBoxViewModel<IArincWord<BArincWord024>>(
				a => "Азимут, °",
				a => ((ArincWord024)a).Azimuth.ToString(),
				SetAzimut);
			
			// Refreshing after each edit keeps the field in step with what the word holds, not
			// just with the typed text.
			azimuth.OnChanged.Subscribe(_ => UpdateWordFields());

			return new[] {azimuth};
		}

		private void SetAzimut(string degr, IArincWord<BArincWord024> arincWord024)
		{
			long res;
			// Text that GetLongValue rejects leaves the word unchanged, and nothing is reported
			// here.
			if (!GetLongValue(degr, out res))
				return;

			var a0024 = (ArincWord024) arincWord024;
			a0024.Azimuth = (int) res;
		}
	}
}
