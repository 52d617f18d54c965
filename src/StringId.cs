/*
 * Lists every localizable string as a StringId member, each carrying its default English text in a
 * Text attribute. Members are grouped by name prefix, and most prefixes include a _Title member
 * holding that window's caption. Two members contain a {0} placeholder and need a format argument.
 */
namespace PelriTix.PositionSense
{
	/// <summary>
	/// Identifiers of the localizable strings, with their default text.
	/// </summary>
	public enum StringId
	{
		/// <summary>
		/// OK has the value 0, and each later member is one more than the member before it.
		/// Inserting a member anywhere but at the end shifts the numeric value of every member
		/// after it.
		/// </summary>
		[Text( "OK" )]
		OK,
		[Text( "Cancel" )]
		Cancel,
		[Text( "Close" )]
		Close,
		[Text( "Start" )]
		Start,
		[Text( "Stop" )]
		Stop,
		[Text( "Finish" )]
		Finish,
		/// <summary>
		/// FPS_lower and FPS_upper differ only in the case of their default text. They are kept as
		/// separate members so each can be worded on its own.
		/// </summary>
		[Text( "fps" )]
		FPS_lower,
		[Text( "FPS" )]
		FPS_upper,
		[Text( "Latency" )]
		Latency,
		/// <summary>
		/// The microsecond abbreviation shown with Latency, which matches
		/// ITracker.ReportAverageLatency being in microseconds.
		/// </summary>
		[Text( "us" )]
		Microsecond_abbr,
		[Text( "PositionSense Configuration" )]
		CF_Title,
		[Text( "Camera" )]
		CF_CameraGroupTitle,
		[Text( "Camera Properties..." )]
		CF_CameraPropertiesButton,
		[Text( "Tracking Profile" )]
		CF_TrackingProfileGroupTitle,
		[Text( "Preview" )]
		CF_PreviewGroupTitle,
		[Text( "Select a camera to preview" )]
		CF_PreviewStatus_Select,
		[Text( "Starting preview..." )]
		CF_PreviewStatus_Starting,
		[Text( "Show centers" )]
		CF_ShowCentersRadio,
		[Text( "Show ignored detections" )]
		CF_ShowIgnoredDetectionsRadio,
		[Text( "Show detection strategy" )]
		CF_ShowDetectionStrategyRadio,
		[Text( "No Profile" )]
		CF_Status_NoProfile,
		[Text( "Profile Complete" )]
		CF_Status_ProfileComplete,
		[Text( "Profiling..." )]
		CF_Status_Profiling,
		[Text( "Prepare the camera and tracking dots. Press 'Begin Profiling' to create a profile." )]
		CF_Instruction_NoProfile,
		[Text( "To change the profile, press 'Clear Profile'." )]
		CF_Instruction_Profiled,
		[Text( "Click on a tracking dot in the preview window." )]
		CF_Instruction_NeedClick,
		[Text( "Move the tracking dot thoughout the range it will be seen in practice. If possible, move the center of the tracking dot to each of the flashing targets in the preview window. Press 'Finish Profiling' when done." )]
		CF_Instruction_NeedRange,
		[Text( "THIS STRING IS NOT LONGER USED." )]
		CF_Instruction_NeedSize,
		[Text( "Begin Profiling" )]
		CF_ProfilingButton_Begin,
		[Text( "Cancel Profiling" )]
		CF_ProfilingButton_Cancel,
		[Text( "Clear Profile" )]
		CF_ProfilingButton_Clear,
		[Text( "Finish Profiling" )]
		CF_ProfilingButton_Finish,
		[Text( "(No detections)" )]
		CF_NoDetections,
		[Text( "PositionSense HT" )]
		HT_Title,
		[Text( "Starting camera..." )]
		HT_Status_StartingCamera,
		[Text( "Press Start to begin..." )]
		HT_Status_PressStart,
		/// <summary>
		/// HT_Status_* and Rom_Status_* share the same default texts but are separate members, so
		/// each can be translated independently.
		/// </summary>
		[Text( "Testing in progress; press Esc to cancel..." )]
		HT_Status_InProgress,
		[Text( "Test complete; press Close or Esc..." )]
		HT_Status_Complete,
		[Text( "Test canceled; press Close or Esc..." )]
		HT_Status_Canceled,
		[Text( "PositionSense M" )]
		M_Title,
		[Text( "Starting preview..." )]
		M_Status_StartingPreview,
		[Text( "Press Start to begin recording..." )]
		M_Status_PressStart,
		[Text( "Recording...Press Stop when done." )]
		M_Status_Recording,
		[Text( "Recording complete. Preparing playback..." )]
		M_Status_PreparingPlayback,
		[Text( "Select the portion of the video to retain and press Finish." )]
		M_Status_SelectAndPressFinish,
		[Text( "Transcribing video and data..." )]
		M_Status_Transcribing,
		[Text( "Do you want to exit and discard this video session?" )]
		M_CancelMessage,
		[Text( "Confirm Cancel" )]
		M_CancelMessageTitle,
		[Text( "Enable" )]
		RomCC_EnableCheckBox,
		[Text( "(Not configured)" )]
		RomCC_Status_NotConfigured,
		[Text( "Configure..." )]
		RomCC_ConfigureButton,
		[Text( "PositionSense AT Configuration" )]
		RomCF_Title,
		[Text( "Rear (Lateral Flexion)" )]
		RomCF_RearDescription,
		[Text( "Side (Flexion/Extension)" )]
		RomCF_SideDescription,
		[Text( "Top (Rotation)" )]
		RomCF_TopDescription,
		[Text( "Rear camera must be either configured or disabled." )]
		RomCF_Message_RearCameraWrong,
		[Text( "Side camera must be either configured or disabled." )]
		RomCF_Message_SideCameraWrong,
		[Text( "Top camera must be either configured or disabled." )]
		RomCF_Message_TopCameraWrong,
		[Text( "Please correct these issues before continuing" )]
		RomCF_Message_CorrectTheseIssues,
		[Text( "Incomplete Configuration" )]
		RomCF_Message_Title,
		[Text( "PositionSense RoM" )]
		Rom_Title,
		[Text( "No tests are enabled. Please reconfigure and then try again." )]
		Rom_NoTestsMessage,
		[Text( "Nothing To Do" )]
		Rom_NoTestsMessageTitle,
		[Text( "Starting camera..." )]
		Rom_Status_StartingCamera,
		[Text( "Press Start to begin..." )]
		Rom_Status_PressStart,
		[Text( "Testing in progress; press Esc to cancel..." )]
		Rom_Status_InProgress,
		[Text( "Test complete; press Close or Esc..." )]
		Rom_Status_Complete,
		[Text( "Test canceled; press Close or Esc..." )]
		Rom_Status_Canceled,
		/// <summary>
		/// The ApplicationException_ members hold error-message texts.
		/// </summary>
		[Text( "Must set the App before showing." )]
		ApplicationException_MustSetApp,
		[Text( "App must have a valid configuration before showing." )]
		ApplicationException_AppMustHaveConfig,
		[Text( "The tracker configuration is invalid. Please reconfigure and try again." )]
		ApplicationException_TrackerConfigInvalid,
		[Text( "The tracker configuration is not complete. Please complete the configuration and try again." )]
		ApplicationException_TrackerConfigIncomplete,
		/// <summary>
		/// {0} is a composite-format placeholder, so this text and the next need one argument
		/// through string.Format. A translation must keep {0} and double any literal brace.
		/// </summary>
		[Text( "The tracker configuration for '{0}' is invalid. Please reconfigure and try again." )]
		ApplicationException_CameraConfigInvalid,
		[Text( "The tracker configuration for '{0}' is not complete. Please complete the configuration and try again." )]
		ApplicationException_CameraConfigIncomplete,
		/// <summary>
		/// The _Line variants of CF_Instruction_NoProfile, NeedClick and NeedRange give the
		/// headband wording for the same steps in place of the dot wording. Configurator opens its
		/// form with TrackerMode.Dots, and LineConfigurator opens it with TrackerMode.Line.
		/// </summary>
		[Text( "Prepare the camera and tracking headband. Press 'Begin Profiling' to create a profile." )]
		CF_Instruction_NoProfile_Line,
		[Text( "Click on a tracking headband in the preview window." )]
		CF_Instruction_NeedClick_Line,
		[Text( "Move the tracking headband thoughout the range it will be seen in practice. If possible, move the headband to each of the flashing targets in the preview window. Press 'Finish Profiling' when done." )]
		CF_Instruction_NeedRange_Line,
		[Text( "Take Photos" )]
		TP_Title,
		[Text( "Complete" )]
		TP_Complete,
		[Text( "Are you sure you want to cancel and discard these photos?" )]
		TP_Message_ConfirmCancel,
		[Text( "Take Photo" )]
		TP_TakePhoto,
		[Text( "Rotate Left" )]
		TP_RotateLeft,
		[Text( "Rotate Right" )]
		TP_RotateRight,
		[Text( "Take Movie" )]
		TM_Title,
		/// <summary>
		/// TM_Record is the last member. New members belong after it so the existing numeric values
		/// stay unchanged.
		/// </summary>
		[Text( "Record" )]
		TM_Record,
	}
}
