/*
 * Wraps a HID accelerometer COM object and turns its polled readings into MotionDetected events.
 * The constructor reads the time window and shock thresholds from the configuration, then Init
 * finds the device by hex vendor and product IDs and builds a polling timer that is not yet
 * started. ArmWake starts the timer in PASSIVE mode and DisarmWake stops it. On each tick, a
 * magnitude outside the low..high band is counted as a shock, and a second shock raises the event
 * unless an in-band reading after the time window has cleared the first one. Dispose stops the
 * timer and releases the COM object.
 */
using System;
using System.Runtime.InteropServices;

using System.Timers;

using System.Threading;

using AntiTheft.Utilities;
using HidAccelerometer;

namespace AntiTheftService {
	// define the Callback sig
	public delegate void MotionDetectedHandler(object sender, MotionDetectedArgs e);
	/// <summary>
	/// Carries the raw, unrounded magnitude of the reading that triggered the event.
	/// </summary>
	public class MotionDetectedArgs : EventArgs {
		public float disturbanceLevel;

		internal MotionDetectedArgs(float dist_level)
		{
			disturbanceLevel = dist_level;
		}
	}

	public sealed class AccelerometerAdapter : IDisposable
	{
		public event MotionDetectedHandler	MotionDetected;// define the type of the event

		// low and high threshold values
		private float mfSensitivityLow;
		/// <summary>
		/// Low and high bounds of the accepted magnitude band; readings outside it count as shocks.
		/// </summary>
		private float mfSensitivityHigh;

		// hold the thresholds
		private float[] marrfThresholds = new float[2];

		// the configuration - singleton
		private ATConfiguration moConfiguration;

		/// <summary>
		/// These defaults are replaced by the constructor arguments and parsed as hex in Init.
		/// </summary>
		public string VendorId = "8086";
		public string ProductId = "101b";
		private Accelerometer moAccelerometer;
		private bool mbPrepared;
    /// <summary>
    /// Makes sure the uncalibrated warning is written to the log only once across all polls.
    /// </summary>
    private bool bReportAccelNotCalibrated = false;

		// records the previous motion
		private DateTime mdtPreviousMotionTime = DateTime.Now;
		private bool mbPreviousMotionDetected = false;
		/// <summary>
		/// Window in 100 ns ticks, so 10,000,000 ticks is 1 second; the constructor replaces it
		/// with the configured value.
		/// </summary>
		private int mMotionsSpanTime = 10000000; // 1 sec, in 100 ns ticks

		/// <summary>
		/// Created in Init, so it is set once construction succeeds.
		/// </summary>
		private System.Timers.Timer mtPoll; // continuous mode polling timer

		private Constants.AccelerometerMode meMode = Constants.AccelerometerMode.PASSIVE;
		private System.Diagnostics.EventLog moATLog;	// the Anti-theft application log

		public AccelerometerAdapter(ATConfiguration at_config, System.Diagnostics.EventLog log, Constants.AccelerometerMode mode,
																string vendor_id, string product_id)
		{
			if ( at_config == null || vendor_id == "" || product_id == "" )
				throw new Exception("Missing or invalid argument(s).");

			// assign the product ID to the accelerometer
			ProductId = product_id;
			VendorId = vendor_id;

			meMode = mode;

			moConfiguration = at_config;

			moATLog = log;

			// This is an unboxing cast, so the stored value must be a boxed int or an
			// InvalidCastException is thrown; it is set before UpdateSensitivity so the threshold
			// log line shows it.
			mMotionsSpanTime = (int) moConfiguration.AntiTheftConfiguration.SystemOptionSettings.MotionsSpanTime.valueObject;

			// update the sensitivity and thresholds
			UpdateSensitivity(at_config);

			// init the accelerometer
			Init();
		} // end constr()

		/// <summary>
		/// Can be called again later to reload the band; both config values must be boxed floats
		/// for these casts.
		/// </summary>
		public void UpdateSensitivity(ATConfiguration at_config)
		{
			mfSensitivityHigh = (float) at_config.AntiTheftConfiguration.ShockDetectionSettings.HiSensitivity.valueObject; //single object
			mfSensitivityLow = (float) at_config.AntiTheftConfiguration.ShockDetectionSettings.LowSensitivity.valueObject;	//single object

			CalculateThresholds();
		}

		// public overloaded construct
		public AccelerometerAdapter(ATConfiguration at_config, System.Diagnostics.EventLog log) :
		this(at_config, log, Constants.AccelerometerMode.PASSIVE, Utils.AccelVendorId, Utils.AccelProductId)
		{
		}

		/// <summary>
		/// Setting this does not recompute the thresholds or the time window; call
		/// UpdateSensitivity for that.
		/// </summary>
		public ATConfiguration configuration
		{
			get {
				return moConfiguration;
			}
			set {
				moConfiguration = value;
			}
		} 

		public bool IsHandlerAttached()
		{
			return MotionDetected != null;
		}

		// arm when wake or plugged in
		//
		public void ArmWake()
		{
			// Does nothing when no device was created.
			if ( moAccelerometer != null ) {
				if ( meMode == Constants.AccelerometerMode.PASSIVE ) {
					// reset the previous motion flag
					mbPreviousMotionDetected = false;
					// Clearing the flag keeps a first shock recorded before disarming from pairing
					// with a new one.
					mtPoll.Enabled=true;
					mtPoll.Start();
				}

				// Wake insensitivity is set in every mode, while polling starts only in PASSIVE
				// mode.
				moAccelerometer.WakeInsensitivity = Utils.WakeInsensitivity;

				moATLog.WriteEntry("Accelerometer ArmWake(): WakeInsensitivity %=" + moAccelerometer.WakeInsensitivity.ToString() );
			} 
		}

	// stop polling
	//
	public void StopPoll()
	{
			try 
			{
			// The catch also covers a timer that was never created.
			mtPoll.Enabled=false;
			System.Diagnostics.Trace.WriteLine("Try to Stop Poll!");	
			}
			catch(Exception ex)
			{
			System.Diagnostics.Trace.WriteLine("Fail to Stop Poll!"+"Exception is "+ ex.Message);
			}
			
		
	}

	// disarm when sleep or unplugged
	//
	public void DisarmWake()
	{
		if ( moAccelerometer != null ) {
			// In other modes the timer is left untouched.
			if ( meMode == Constants.AccelerometerMode.PASSIVE )
				mtPoll.Enabled=false;

			// Zero clears the wake insensitivity set by ArmWake.
			moAccelerometer.WakeInsensitivity = 0;
		}
	}
	
	// the Init methods
	private void Init()
	{
		try			{
			moAccelerometer = new AccelerometerClass();
		}
		catch
		{
			throw new Exception("Unable to create the Accelerometer object");
		}

		try
		{
			// Hex parsing means "8086" becomes 32902 and "101b" becomes 4123.
			int vid = int.Parse(VendorId, System.Globalization.NumberStyles.HexNumber);
			int pid = int.Parse(ProductId, System.Globalization.NumberStyles.HexNumber);

		

			bool bdev = moAccelerometer.FindHidDevice(vid, pid);

			if	(bdev==false)
				{
				throw new Exception("Accelerometer device not found [VID=" + VendorId+ ",PID=" + ProductId +"]; check the configuration " );
				}
		}
		catch
		{
			// No adapter is made to Dispose, so the COM object is released here.
			Marshal.ReleaseComObject(moAccelerometer);
			moAccelerometer = null;
			// Rethrows the original exception, so the constructor fails with it.
			throw;
		}


		// An uncalibrated device only produces a warning here; its readings are rejected later in
		// mtPoll_Elapsed.
		bool bCalibrated = moAccelerometer.IsCalibrated;

		if(bCalibrated == false)
		{
			string configFile = moAccelerometer.ConfigFile;

			moATLog.WriteEntry("WARNING THE ACCELEROMTER IS NOT CALIBRATED - Config File = " + configFile,
								   System.Diagnostics.EventLogEntryType.Error
								   ); 
		}

		moATLog.WriteEntry("AccelerometerAdapter Init() - The current Insensitivity: " + moAccelerometer.Insensitivity.ToString());

		moATLog.WriteEntry("Initialize the Accelerometer COM mtPoll_Elapsed() event delegate");
		// The interval is in milliseconds, and Elapsed runs on a thread-pool thread; the timer
		// starts only in ArmWake.
		mtPoll=new System.Timers.Timer(Utils.AccelPollRate);
		mtPoll.Elapsed+=new ElapsedEventHandler(mtPoll_Elapsed);

		mbPrepared = true;
		moATLog.WriteEntry("AccelerometerAdapter Initialized - status: " + mbPrepared);
	} // end Init

		// adjust the thresholds
		private void CalculateThresholds()
		{
			// A zero or negative configured value falls back to the built-in default for that
			// bound.
			if ( mfSensitivityLow > 0 ) {
				marrfThresholds[0]	= mfSensitivityLow;	
			} else {
				marrfThresholds[0] 	= Utils.Round(0.82f);
			} 
			if ( mfSensitivityHigh > 0 ) {
				marrfThresholds[1]	= mfSensitivityHigh;
			} else {
				marrfThresholds[1] 	= Utils.Round(1.05f);
			}
		
			moATLog.WriteEntry("AT motions Threshold [" + marrfThresholds[0] + 
												"].." + "[" + marrfThresholds[1] + 
												"] - MotionTimeSpan (in 100 nanoSec): " + mMotionsSpanTime);
		}

		// actual raising of the event
		private void RaiseMotionDetectedEvent(float magnitude)
		{
			MotionDetectedArgs args = new MotionDetectedArgs(magnitude);
			if ( MotionDetected != null && args!= null ) {
			  MotionDetected(this, args);
			}
		}

    private void mtPoll_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
    {
			long motionLength;

			// Each reading is a COM object and is released on every path below except the null
			// one.
			MeterReading reading = moAccelerometer.GetReading();
			if ( reading == null ) {
				moATLog.WriteEntry(" FATAL ERROR Invalid Accelerometer's MeterReading Object",
							System.Diagnostics.EventLogEntryType.Error);
				return;
			}

			if (Environment.UserInteractive==true)
				System.Diagnostics.Trace.WriteLine("AntiTheft Service moAccelerometer_Reading - Magnitude:" + reading.Magnitude);

      // If the reading says uncalibrated but the device says calibrated, the inconsistency is
      // logged and the reading is still processed.
      if (reading.IsCalibrated == false)
      {
        if (moAccelerometer.IsCalibrated == false)
        {
          if (bReportAccelNotCalibrated == false)
          {
            moATLog.WriteEntry("WARNINGS: Accelerometer is not calibrated.\n Re-calibrate and restart system",
                      System.Diagnostics.EventLogEntryType.Error);
            bReportAccelNotCalibrated = true;
          }
          Marshal.ReleaseComObject(reading);
          return;
        }
        moATLog.WriteEntry("WARNINGS: Accelerometer calibration status inconsistent",
          System.Diagnostics.EventLogEntryType.Error);
      }

			DateTime recTime = DateTime.Now;
			// The magnitude and time are captured before release, because the reading can't be
			// used afterwards.
			float fMagnitude = reading.Magnitude;

			// release the readings
			Marshal.ReleaseComObject(reading);
			reading = null;

			// check the threshold first 
			if (  Utils.Round(fMagnitude) < marrfThresholds[0] ||
						Utils.Round(fMagnitude) > marrfThresholds[1] ) {
				// record the T and the Magnitude
				System.Diagnostics.Trace.WriteLine("[ATService] - Shock Detected: ["
													+ marrfThresholds[0] +
													"].." + "[" + Utils.Round(fMagnitude) + 
													"].." + "[" + marrfThresholds[1] + "]");
		
				// then check if previous motion
				if ( mbPreviousMotionDetected ) {
					// reset it
					mbPreviousMotionDetected = false;

					RaiseMotionDetectedEvent(fMagnitude);
				} else {
					mbPreviousMotionDetected = true;
					mdtPreviousMotionTime = recTime;
    			System.Diagnostics.Trace.WriteLine("Recorded the 1st motion - level: " + Utils.Round(fMagnitude));
				}//end if - previous detected ?
			}else{
				if(mbPreviousMotionDetected == true)
				{
					 // For example, an in-band reading 1.5 s after the first shock gives
					 // 15,000,000 ticks, which exceeds a 10,000,000 window and clears the first
					 // shock.
					 motionLength = recTime.Ticks - mdtPreviousMotionTime.Ticks;

					if(motionLength > mMotionsSpanTime)
					{
						mbPreviousMotionDetected = false;
						   System.Diagnostics.Trace.WriteLine("Reset 1st motion since: " + mdtPreviousMotionTime.ToLongTimeString() 
														  + " - current level: " + Utils.Round(fMagnitude) + " - elapsed time: " + motionLength.ToString() );
					}
				}
			}//end if-within threholds	
		}// end Reading() 

		// base method to Dispose
		public void Dispose()
		{
			// The timer is stopped first so no tick can reach the COM object after it is released.
			mtPoll.Stop();
			mtPoll.Dispose();

			if ( moAccelerometer != null ) {
				Marshal.ReleaseComObject(moAccelerometer);
				moAccelerometer = null;
			}
		} // end Dispose()	

  } // end 

}//end NameSpace
