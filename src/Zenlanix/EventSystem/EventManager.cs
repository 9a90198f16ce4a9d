/*
 * Keeps a registry of application event objects and routes typed invoke calls to them. The
 * constructor fills a list with one new instance per event class. Callers then fetch an event by
 * its exact runtime type through GetEvent, or fire it through one of the Invoke methods. Each
 * Invoke method looks up the event and forwards its arguments to the matching method on
 * IApplicationEvent. The static Instance property hands out a shared manager built on first use,
 * so code that goes through it shares the same event objects and their subscribers. The lookup
 * runs again on every call, with no caching.
 */
using System.Collections.Generic;
using System.Linq;
using Zenlanix.EventSystem.ApplicationEvents;
using UnityEngine;

namespace Zenlanix.EventSystem {
    /// <summary>
    /// Each manager owns its own event objects, so code that subscribes and code that invokes must
    /// reach the same manager, normally through Instance, for an invoke to arrive.
    /// </summary>
    public class EventManager : IEventManager {
        /// <summary>
        /// Backing field for Instance; it stays null until the property is first read.
        /// </summary>
        private static EventManager instance;
        /// <summary>
        /// Holds every registered event object; it is filled once in the constructor and afterwards
        /// only read by GetEvent.
        /// </summary>
        private List<IApplicationEvent> applicationEvents;

        /// <summary>
        /// Creates the shared manager on the first read and returns that same object afterwards.
        /// The constructor stays public, so a manager made with new is separate from this one and
        /// holds different event objects.
        /// </summary>
        public static EventManager Instance {
            get {
                if (instance == null) {
                    instance = new EventManager();
                }

                return instance;
            }
        }

        /// <summary>
        /// The list must exist before InitEvents runs, since InitEvents adds into it; swapping
        /// these two lines would throw a NullReferenceException.
        /// </summary>
        public EventManager() {
            applicationEvents = new List<IApplicationEvent>();
            InitEvents();
        }

        /// <summary>
        /// Registers one freshly created object per listed event class. Order matters only for
        /// lookup: GetEvent takes the first entry whose type matches, so if a class is listed more
        /// than once, the earlier instance is the one every call receives and later copies are
        /// never reached.
        /// </summary>
        private void InitEvents() {
            // To make an event reachable, add an instance of its class here; a class absent from
            // this list cannot be found by GetEvent, and any Invoke call for it fails.
            applicationEvents.AddRange(new List<IApplicationEvent>() {
                (new OnTargetModePracticeChangedState()),
                (new OnTargetModeShotOnTarget()),
                (new OnTargetModeCarryTotalChanged()),
                (new OnTargetModeEnable()),
                (new OnTargetModeDistanceSet()),
                (new OnTargetModeStart()),
                (new OnTargetModeStop()),
                (new OnTargetModeCreateShotGroup()),
                (new OnTargetModeHideEditButton()),
                (new OnTargetModeSwitchToTargetModeShotGroup()),
                (new OnTargetModeStaticRandomModeChanged()),
                (new OnTargetModeUpdateRandomTargetPosition()),
                (new OnBrandImageImport()),
                (new OnShotTreeResizeEvent()),
                (new OnRemoveTagEvent()),
                (new OnAddTagsToTagGroupEvent()),
                (new OnBallTypeSelectedEvent()),
                (new OnCancelLoadingCanvasEvent()),
                (new OnCloseAnalysisCanvasEvent()),
                (new OnLicenseKeyInvalid()),
                (new OnCloseDataTileOptionsEvent()),
                (new OnCloseQuitGameEvent()),
                (new OnCloseReportsEvent()),
                (new OnCloseViewOptionsEvent()),
                (new OnCloseVirtualKeyboardEvent()),
                (new OnCloseWorkflowEvent()),
                (new OnClubSelectedEvent()),
                (new OnDataTileParametersChangedEvent()),
                (new OnDataTileFooterChangedEvent()),
                (new OnDestroyConfirmationPanelEvent()),
                (new OnDeviceSettingsOpenEvent()),
                (new OnEditBallEvent()),
                (new OnEditClubEvent()),
                (new OnEditPlayerEvent()),
                (new OnEditShotEvent()),
                (new OnEditTagGroupsEvent()),
                (new OnEditTagsEvent()),
                (new OnFlightConfigChangedEvent()),
                (new OnFlightStatusEvent()),
                (new OnFlightAnimatedEvent()),
                (new OnHideLoadingCanvasEvent()),
                (new OnIsometricCameraChangedEvent()),
                (new OnLoadSceneEvent()),
                (new OnNewSessionCloseEvent()),
                (new OnNewSessionOpenEvent()),
                (new OnNewShotGroupCloseEvent()),
                (new OnOpenAnalysisCanvasEvent()),
                (new OnOpenDataTileOptionsEvent()),
                (new OnOpenPlayerSelectionEvent()),
                (new OnOpenQuitGameEvent()),
                (new OnOpenReportsEvent()),
                (new OnGenerateReportsEvent()),
                (new OnOpenViewOptionsEvent()),
                (new OnOpenVirtualKeyboardEvent()),
                (new OnQuitGameEvent()),
                (new OnRemoveTagGroupEvent()),
                (new OnRenameGroupEvent()),
                (new OnResetPasswordEvent()),
                (new OnSelectPlayerByIDEvent()),
                (new OnSelectViewEvent()),
                (new OnSelectWorkflowEvent()),
                (new OnSetShotTreeParameterEvent()),
                (new OnSettingsCloseEvent()),
                (new OnSettingsOpenEvent()),
                (new OnShowLoadingCanvasEvent()),
                (new OnShowMainMenuEvent()),
                (new OnHideMainMenuEvent()),
                (new OnTableParametersChangedEvent()),
                (new OnToggleAddButtonEvent()),
                (new OnToggleApexGridEvent()),
                (new OnToggleCurveEvent()),
                (new OnToggleDistanceMarkersEvent()),
                (new OnToggleEllipsesEvent()),
                (new OnToggleOfflineEvent()),
                (new OnToggleTagEvent()),
                (new OnToggleTracersEvent()),
                (new HideTilesForSecondDisplayEvent()),
                (new LockCameraForSecondDisplayEvent()),
                (new OnUnloadSceneEvent()),
                (new OnViewSizeChangedEvent()),
                (new OnOpenDropDownMenu()),
                (new OnCloseDropDownMenu()),
                (new OnClubViewResized()),
                (new OnAutoConnectEvent()),
                (new OnSetSpinnerState()),
                (new OnSimulateShotFinishedEvent()),
                (new OnDisableAutoConnect()),
                (new OnRecoveryUpdate()),
                (new OnSecondDisplayDataTileToggleChanged()),
                (new OnSecondDisplayClubToggleChanged()),
                (new OnSecondDisplayClubViewScroll()),
                (new OnOpenSecondScreenAdditionalInformation()),
                (new OnCloseSecondScreenAdditionalInformation()),
                (new OnRemoveSecondDisplayParameter()),
                (new OnDisableAutoConnect()),
                (new OnResetViewportPositionEvent()),
                (new OnSetViewportPositionEvent()),
                (new OnChangeViewFromBackView()),
                (new OnFilterSessionsByItemEvent()),
                (new OnOpenSessionBrowserEvent()),
                (new OnUpdateNetworkPlayer()),
                (new OnActivateChaseForMainScreen()),
                (new OnActiveChaseForSecondScreen()),
                (new OnShowIsometricCameraChaseFlight()),
                (new OnEnableLineMovingEvent()),
                (new OnShotTaken()),
                (new OnShotClubProcessed()),
                (new OnShotSpinProcessed()),
                (new OnShotTotalProcessed()),
                (new OnShotInitialSingleFrameTotalProcessed()),
                (new OnSetActiveShot()),
                (new OnPageTableEvent()),
                (new OnTableColumnIndexChangedEvent()),
                (new OnClubToggleChangedEvent()),
                (new OnSessionEndedEvent()),
                (new OnDeleteSessionEvent()),
                (new OnFlightSimulatorInit()),
                (new OnChaseCameraMoveSimulation()),
                (new OnChaseCameraSwitchOnPhysics()),
                (new OnEnableBallLaunch()),
                (new OnLinkSubscriptionUpgradeEvent()),
                (new OnDisplaySettingsReset()),
                (new OnShowNumPadEvent()),
                (new OnHideNumPadEvent()),
                (new HideAllNumPadsEvent()),
                (new OnResizeDataTileStripEvent()),
                (new OnSetTargetButton()),
                (new OnTableScrolledHorizontally()),
                (new OnAnimateMenu()),
                (new OnCameraResizerEvent()),
                (new OnUpdateImpactEvent()),
                (new OnShowTutorialLinkEvent()),
                (new OnReportGenerationEvent()),
                (new OnColorPickerSelectedEvent()),
                (new OnCameraTargetDisplayChangedEvent()),
                (new OnTagDragEnd()),
                (new OnToggleHelpSystem()),
                (new OnSetIsometricView()),
                (new OnSetupNewShotGroupEvent()),
                (new OnSetupNewShotGroupInActiveSessionEvent()),
                (new OnUpdatePlayerNameEvent()),
                (new OnFillShotDataFieldsEvent()),
                (new OnCreateShotGroupEvent()),
                (new OnSetupShotEditingEvent()),
                (new OnClearTagAddFieldEvent()),
                (new OnPreviousStepEvent()),
                (new OnSideBarExpand()),
                (new OnLeftPanelHideShowStateChangedEvent()),
                (new OnBottomPanelHideShowStateChangedEvent()),
                (new OnClubConfigChanged()),
                (new OnSetAppState()),
                (new OnShowPageEvent()),
                (new OnHidePageEvent()),
                (new OnSetWorkflowOfHistoryState()),
                (new OnActivateQuestionnaireWorkflowEvent()),
                (new OnMoveToNextSubworkflowState()),
                (new OnRecommendedClubSelected()),
                (new OnMoveToPreviousSubworkflowState()),
                (new OnMoveToTargetSubworkflowState()),
                (new OnActivateGamerTestingWorkflowEvent()),
                (new CreatePerformanceFittingSessionEvent()),
                (new OnShowHideDefaultLayoutUI()),
                (new OnConfirmShotTendention()),
                (new OnSetAllowShotsStateValue()),
                (new OnShowLowerPanelEvent()),
                (new SetLowerPanelTilesEvent()),
                (new OnSetGamerTestingDataEvent()),
                (new OnActivateGamerPerformanceFittingResultWorkflowEvent()),
                (new SimulatePerformanceFittingShot()),
                (new SetNextGaugeTileOnSummary()),
                (new SetPreviousGaugeTileOnSummary()),
                (new SelectGaugeTileOnSummary()),
                (new OnSetOptimalPerformanceFittingData()),
                (new AllowViewSwappingEvent()),
                (new MinimizeSideBarEvent()),
                (new SetCurrentViewParentEvent()),
                (new SendRecommendationDataToFSXLiveServerEvent()),
                (new SetImprovementOpportunityEvent()),
                (new ViewLocalClubRecommendationsEvent()),
                (new MaximizeSideBarEvent()),
                (new OnCreateShotGroupForPFE()),
                (new OnSwitchPFEMode()),
                (new OnLogoutEvent()),
                (new CreatePageEvent()),
                (new DestroyPageEvent()),
                (new OnUpdateLicenseForPFE()),
                (new OpenBrandManagementTabEvent()),
                (new OnCameraReturned()),
                (new EnableDisableIsometricCameraEvent()),
                (new SetSfeCameraPositionEvent()),
                (new SetCameraController()),
                (new GetCameraController()),
                (new MaximizeSidebarAfterSfe()),
                (new StopAllChaseCameraCoroutinesEvent()),
                (new UpdateGreenPositionEvent()),
                (new OnWorldToScreenSpaceAnchorAddedEvent()),
                (new OnToggleAllSettingsTags()),
                (new OnClickRemoveSettingsTags()),
                (new OnChangeSettingsTagTab()),
                (new OnDrivingRangeUnloadedEvent()),
                (new OnOpenClubsAndTagsSettings()),
                (new OnHoverLowerPanelEvent()),
                (new StartCollapsingLowerPanelEvent()),
                (new UpdateReportTypeEvent()),
                (new OnSetCompareModeSfe()),
                (new OnUpdateSfeObservables()),
                (new RemoveOptimalShotEvent()),
                (new OnBallLeftDisplay2CullingBoxEvent()),
                (new OnDeclareDisplay2ScreenImpactBoxColliderEvent()),
                (new OnDeclareTerrainBoxColliderEvent()),
                (new OnUpdatePlayerSelectionData()),
                (new OnRemoveEndpointsOnLegacyFlightView()),
                (new OnRoomConfigUpdatedEvent()),
                (new SimulateNormalizationShot()),
                (new TableLoadingStateEvent())
            });
        }

        /// <summary>
        /// Matches by exact runtime type: x.GetType() == typeof(T) ignores subclasses and
        /// interfaces, so asking for a base class or for IApplicationEvent finds nothing. The scan
        /// walks the list from the start on every call. When nothing matches, FirstOrDefault gives
        /// null and the cast yields default(T), which is null for class types.
        /// </summary>
        public T GetEvent<T>() {
            return (T) applicationEvents.FirstOrDefault(x => x.GetType() == typeof(T));
        }

        /// <summary>
        /// Fires the event with no arguments. Every Invoke method below has the same shape: look up
        /// T, cast the result to IApplicationEvent and forward the arguments. If T is not
        /// registered, the lookup returns null and the call throws a NullReferenceException before
        /// any subscriber runs.
        /// </summary>
        public void Invoke<T>() {
            ((IApplicationEvent) GetEvent<T>()).Invoke();
        }

        /// <summary>
        /// Forwards one int to InvokeInt on the event found for T.
        /// </summary>
        public void InvokeInt<T>(int value) {
            ((IApplicationEvent) GetEvent<T>()).InvokeInt(value);
        }

        /// <summary>
        /// Forwards one string to InvokeString on the event found for T.
        /// </summary>
        public void InvokeString<T>(string value) {
            ((IApplicationEvent) GetEvent<T>()).InvokeString(value);
        }

        /// <summary>
        /// Forwards both strings, in the same order, to InvokeDoubleString; note the singular name
        /// on the interface side.
        /// </summary>
        public void InvokeDoubleStrings<T>(string value1, string value2) {
            ((IApplicationEvent) GetEvent<T>()).InvokeDoubleString(value1, value2);
        }

        /// <summary>
        /// Forwards both ints, in the same order, to InvokeDoubleInt.
        /// </summary>
        public void InvokeDoubleInts<T>(int value1, int value2) {
            ((IApplicationEvent) GetEvent<T>()).InvokeDoubleInt(value1, value2);
        }

        /// <summary>
        /// Forwards one float to InvokeFloat on the event found for T.
        /// </summary>
        public void InvokeFloat<T>(float value) {
            ((IApplicationEvent) GetEvent<T>()).InvokeFloat(value);
        }

        /// <summary>
        /// Forwards both floats, in the same order, to InvokeFloatFloat.
        /// </summary>
        public void InvokeFloatFloat<T>(float value1, float value2) {
            ((IApplicationEvent) GetEvent<T>()).InvokeFloatFloat(value1, value2);
        }

        /// <summary>
        /// Unlike its siblings, this one calls TripleFloatEvent rather than a method named Invoke…;
        /// the three floats pass through in the order given.
        /// </summary>
        public void InvokeTripleFloat<T>(float value1, float value2, float value3) {
            ((IApplicationEvent) GetEvent<T>()).TripleFloatEvent(value1, value2, value3);
        }

        /// <summary>
        /// Forwards a double to InvokeDouble; int or float arguments at the call site widen into it
        /// implicitly.
        /// </summary>
        public void InvokeDouble<T>(double value) {
            ((IApplicationEvent) GetEvent<T>()).InvokeDouble(value);
        }

        /// <summary>
        /// Forwards one bool to InvokeBool on the event found for T.
        /// </summary>
        public void InvokeBool<T>(bool value) {
            ((IApplicationEvent) GetEvent<T>()).InvokeBool(value);
        }

        /// <summary>
        /// Forwards both bools, in the same order, to InvokeDoubleBool.
        /// </summary>
        public void InvokeDoubleBool<T>(bool value1, bool value2) {
            ((IApplicationEvent) GetEvent<T>()).InvokeDoubleBool(value1, value2);
        }

        /// <summary>
        /// The string is optional; a caller that passes only the bool still has the parameter's
        /// default string forwarded, so receivers always get a non-null value in that case.
        /// </summary>
        public void InvokeBoolString<T>(bool value1, string value2 = "") {
            ((IApplicationEvent) GetEvent<T>()).InvokeBoolString(value1, value2);
        }

        /// <summary>
        /// Accepts any object, so value types are boxed and the receiving handler must cast back to
        /// the type it expects.
        /// </summary>
        public void InvokeObject<T>(object value) {
            ((IApplicationEvent) GetEvent<T>()).InvokeObject(value);
        }

        /// <summary>
        /// Forwards a Unity GameObject reference to InvokeGameObject.
        /// </summary>
        public void InvokeGameObject<T>(GameObject value) {
            ((IApplicationEvent) GetEvent<T>()).InvokeGameObject(value);
        }

        /// <summary>
        /// Forwards both GameObject references, in the same order, to InvokeTwoGameObject.
        /// </summary>
        public void InvokeTwoGameObject<T>(GameObject value1, GameObject value2) {
            ((IApplicationEvent) GetEvent<T>()).InvokeTwoGameObject(value1, value2);
        }
    }
}
