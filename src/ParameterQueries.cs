/*
 * Gathers slash-separated parameter paths in one static class, each starting with a top-level
 * segment such as PingModeManager, SonarProcessingMgr, OwnShip or WindowManager. Paths containing
 * {0} are templates, which the caller must pass through string.Format with one argument before
 * use. The other paths are complete as written. The class holds no state beyond these fields and
 * performs no lookup itself.
 */
namespace Lornevia.CommonAndInterfaces.Utility {
  /// <summary>
  /// The fields are static readonly rather than const, so none of them can serve as a switch case
  /// label or an attribute argument.
  /// </summary>
  public static class ParameterQueries {
    public static readonly string Dataset4DisplayArray = "PingModeManager/Dataset4DisplayArray";
    public static readonly string DatasetNames4DisplayArray = "PingModeManager/DatasetNames4DisplayArray";

    public static readonly string TranceiverPingChannels = "TransceiverMgr/Channels";

    public static readonly string ViewRange = "SonarProcessingMgr/ViewRange";
    public static readonly string RequestedViewRange = "SonarProcessingMgr/RequestedRange";

    public static readonly string Tilt = "PingModeManager/SelectedPing_Tilt";
    public static readonly string MaximumSignalValue = "ProcessProxyManager/MaximumSignalValue";

    public static readonly string WorkspaceState = "WindowManager/WorkspaceState";
    public static readonly string WorkspaceZoomViewParameter = "WindowManager/WorkspaceZoomView";
    public static readonly string WorkspaceVerticalSiceViewParameter = "WindowManager/WorkspaceVerticalSliceView";

    public static readonly string Operation = "OperationControl/MainOperation";

		/// <summary>
		/// Templates from here to PingArray that contain {0} take one format argument; for example,
		/// string.Format(SteeringRxX, "A") gives "PingModeManager/A/SteeringRxX". BeamsBaseQuery
		/// filled the same way yields only the prefix these templates share.
		/// </summary>
		public static readonly string BeamsBaseQuery = "PingModeManager/{0}";
		public static readonly string SteeringRxX = "PingModeManager/{0}/SteeringRxX";
		public static readonly string SteeringRxY = "PingModeManager/{0}/SteeringRxY";
		public static readonly string SteeringTxX = "PingModeManager/{0}/SteeringTxX";
		public static readonly string SteeringTxY = "PingModeManager/{0}/SteeringTxY";
		public static readonly string SelectedPingName = "PingModeManager/SelectedPing_Name";
		public static readonly string OpeningAngleRxX = "PingModeManager/{0}/OpeningRxX";
		public static readonly string OpeningAngleRxY = "PingModeManager/{0}/OpeningRxY";
		public static readonly string NumberOfBeamsRx = "PingModeManager/{0}/NoOfBeamsRx";
		/// <summary>
		/// These two fields map to the OpeningTxY and OpeningTxX path segments, not to segments
		/// named after the fields.
		/// </summary>
		public static readonly string BeamWidthY = "PingModeManager/{0}/OpeningTxY";
		public static readonly string BeamWidthX = "PingModeManager/{0}/OpeningTxX";
		public static readonly string SelectedPingCombLength = "PingModeManager/SelectedPing_CombLength";
		public static readonly string SelectedPingParentArray = "PingModeManager/SelectedPing_ParentArray";
		public static readonly string PingList = "PingModeManager/{0}/PingList";
    /// <summary>
    /// Fixed counterpart of the PingList template above, with no {0} segment.
    /// </summary>
    public static readonly string MainPingList = "PingModeManager/PingList";
		public static readonly string PingArray = "PingModeManager/{0}/PingArray";

    /// <summary>
    /// Paths from here to VesselPitch sit under SonarProcessingMgr and need no format argument.
    /// </summary>
    public static readonly string PingNumber = "SonarProcessingMgr/PingNumber";
    public static readonly string PingVesselPosition = "SonarProcessingMgr/Position";
    public static readonly string VesselSpeed = "SonarProcessingMgr/Speed";
    public static readonly string VesselDepth = "SonarProcessingMgr/VesselDepth";
    public static readonly string VesselMruHeading = "SonarProcessingMgr/MRUHeading";
    public static readonly string VesselHeave="SonarProcessingMgr/Heave";
    public static readonly string VesselRoll="SonarProcessingMgr/Roll";
		public static readonly string VesselPitch = "SonarProcessingMgr/Pitch";

		/// <summary>
		/// These three offsets and the two position paths below sit under OwnShip.
		/// </summary>
		public static readonly string TransducerOffsetX = "OwnShip/TransducerOffsetX";
		public static readonly string TransducerOffsetY = "OwnShip/TransducerOffsetY";
		public static readonly string TransducerOffsetZ = "OwnShip/TransducerOffsetZ";

		public static readonly string VesselLatitude = "OwnShip/Latitude";
		public static readonly string VesselLongitude = "OwnShip/Longitude";

		/// <summary>
		/// Despite its nested segments, this is a fixed path that takes no format argument.
		/// </summary>
		public static readonly string PVSBearing = "PingModeManager/SHH/PVS/Bearing";

		public static readonly string PingExecuted = "TransceiverMgr/PingTime";

		public static readonly string SelectedPingBearing = "PingModeManager/SelectedPing_Bearing";

		/// <summary>
		/// The command paths from here to ZoomSingleView share the
		/// WindowManager/WorkspaceControl/ActiveView prefix and differ only in the final command
		/// segment.
		/// </summary>
		public static readonly string ShowHideMarkers = "WindowManager/WorkspaceControl/ActiveView/ShowHideMarkersCommand";
		public static readonly string ShowHideRangeRings = "WindowManager/WorkspaceControl/ActiveView/ShowHideRangeRingsCommand";
		public static readonly string ShowHideGridLines = "WindowManager/WorkspaceControl/ActiveView/ShowHideGridLinesCommand";
		public static readonly string ShowHideTracks = "WindowManager/WorkspaceControl/ActiveView/ShowHideTracksCommand";
		public static readonly string ShowHideCoveragePlot = "WindowManager/WorkspaceControl/ActiveView/ShowHideCoveragePlotCommand";
		public static readonly string ShowHideChart = "WindowManager/WorkspaceControl/ActiveView/ShowHideChartCommand";

		public static readonly string ZoomPriorityTarget = "WindowManager/WorkspaceControl/ActiveView/ZoomPriorityTargetCommand";
		public static readonly string ZoomSingleView = "WindowManager/WorkspaceControl/ActiveView/ZoomSingleViewCommand";

    /// <summary>
    /// This is the only path under SaBottomProfileManager.
    /// </summary>
    public static readonly string BottomProfileProfiles = "SaBottomProfileManager/Profiles";
  };
}
