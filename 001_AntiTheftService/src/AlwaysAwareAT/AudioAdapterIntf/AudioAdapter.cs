/*
 * Wraps the native alarm audio library as static calls that throw a Win32Exception whenever a call
 * returns anything but S_OK. Init is the only method that turns a missing DLL or entry point into
 * a Win32Exception. It is also the only one that puts the native result in NativeErrorCode, and
 * only for the file-not-found result, so callers can single out that case. The other methods write
 * the raw result into the message text instead.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;


namespace AlwaysAwareAT.AudioAdapterIntf
{
	/// <summary>
	/// AudioAdapter - init / close the native alarm audio - turn alarm on/off
	/// </summary>
	internal sealed class AudioAdapter
	{
		public const uint S_OK = 0x00000000;
		/// <summary>
		/// HRESULT form of the Win32 file-not-found error. Init uses it to choose the coded
		/// exception over the generic one.
		/// </summary>
		public const uint E_FILE_NOT_FOUND = 0x80070002;


		// DLL Entry Points
		[DllImport("VistaAudioAdapter", CharSet=System.Runtime.InteropServices.CharSet.Auto)]
		private static extern UInt32 AlarmInit([MarshalAs(UnmanagedType.BStr)] String bstrWaveFile);	// HRESULT
		[DllImport("VistaAudioAdapter", CharSet=System.Runtime.InteropServices.CharSet.Auto)]
		private static extern UInt32 AlarmClose();													// HRESULT
		[DllImport("VistaAudioAdapter", CharSet=System.Runtime.InteropServices.CharSet.Auto)] 
		private static extern UInt32 AlarmOn();													// HRESULT
		[DllImport("VistaAudioAdapter", CharSet=System.Runtime.InteropServices.CharSet.Auto)] 
		private static extern UInt32 AlarmOff();													// HRESULT
        [DllImport("VistaAudioAdapter", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        private static extern UInt32 GetDeviceCurrentFormat(ref int devFormat);                                     // HRESULT



		// Init
		public static void Init(String str)
		{
			try
			{
				UInt32 hr = AlarmInit(str);
				
				// throw if error
				if (hr != S_OK)
					throw
						(hr == E_FILE_NOT_FOUND)
                        ? new Win32Exception((int)hr, "VistaAudioAdapter - *** Wave file not found ****")
                        : new Win32Exception("VistaAudioAdapter - *** Unknow Error ****");
			}

			catch(DllNotFoundException d)
			{
				throw new Win32Exception("VistaAudioAdapter - *** DLL not found: " + d.Message);
			}

			catch(EntryPointNotFoundException ep)
			{
				throw new Win32Exception("VistaAudioAdapter - *** DLL Entry point not found " + ep.Message);
			}
		}

		// Shutdown 
		public static void Shutdown()
		{
			// throw if error
			UInt32 hr = AlarmClose();

			// The result is appended as unsigned decimal, so 0x80070002 would read as 2147942402.
			if (hr != S_OK)
				throw new Win32Exception("VistaAudioAdapter - *** AlarmClose Error: " + hr);
		}

		// TurnAlarmOn
		public static void TurnAlarmOn()
		{
			// throw if error
			UInt32 hr = AlarmOn();

			if (hr != S_OK)
				throw new Win32Exception("VistaAudioAdapter - *** TurnAlarmOn Error: " + hr);
		}

		// TurnAlarmOff
		public static void TurnAlarmOff()
		{
			// throw if error
			UInt32 hr = AlarmOff();

			if (hr != S_OK)
				throw new Win32Exception("VistaAudioAdapter - *** TurnAlarmOff Error: " + hr);
		}

        // GetDeviceCurrentFormat
        public static int GetDeviceCurrentFormat()
        {
            // throw if error
            int devFormat = 0;
            // devFormat starts at 0 and is only returned if the native call reports S_OK.
            UInt32 hr = GetDeviceCurrentFormat(ref devFormat);

            if (hr != S_OK)
                throw new Win32Exception("VistaAudioAdapter - *** GetDeviceCurrentFormat Error: " + hr);

            return devFormat;
        }
	}
}
