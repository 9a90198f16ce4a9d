/*
 * Declares event classes derived from BaseEvent in FSS, each acting as a distinct typed channel.
 * Most are empty subclasses whose type alone identifies the event; the others add public Action
 * delegates, stored values or overrides. The helpers that raise these added delegates use
 * ?.Invoke, so raising with no subscriber does nothing. Some classes also keep the last values
 * sent as properties, letting code read current state without subscribing. Generic helpers send
 * typeof(T), so listeners receive a Type, never an instance.
 */
using System;
using FSS;
using UnityEngine;

public class AllowViewSwappingEvent : BaseEvent { }
/// <summary>
/// The two InvokeType overloads feed separate delegates: without data they raise typeEvent, with
/// data typeAndDataEvent, so a subscriber to one never hears calls made through the other. T is not
/// constrained; any type can be sent.
/// </summary>
public class CreatePageEvent : BaseEvent
{
    public Action<Type> typeEvent;
    public Action<Type, object> typeAndDataEvent;

    public virtual void InvokeType<T>()
    {
        typeEvent?.Invoke(typeof(T));
    }

    /// <summary>
    /// The data argument is passed through as is, so the subscriber must know what type to expect
    /// for each T.
    /// </summary>
    public virtual void InvokeType<T>(object data)
    {
        typeAndDataEvent?.Invoke(typeof(T), data);
    }
}

public class CreatePerformanceFittingSessionEvent : BaseEvent { }
/// <summary>
/// Holds only the data-free half of the CreatePageEvent pattern: InvokeType&lt;T&gt;() hands
/// typeof(T) to typeEvent.
/// </summary>
public class DestroyPageEvent : BaseEvent
{
    public Action<Type> typeEvent;

    public virtual void InvokeType<T>()
    {
        typeEvent?.Invoke(typeof(T));
    }
}

public class EnableDisableIsometricCameraEvent : BaseEvent { }
public class GetCameraController : BaseEvent { }
public class HideAllNumPadsEvent : BaseEvent { }
public class HideTilesForSecondDisplayEvent : BaseEvent { }
public class LockCameraForSecondDisplayEvent : BaseEvent { }
public class MaximizeSidebarAfterSfe : BaseEvent { }
public class MaximizeSideBarEvent : BaseEvent { }
public class MinimizeSideBarEvent : BaseEvent { }
public class OnActivateChaseForMainScreen : BaseEvent { }
public class OnActiveChaseForSecondScreen : BaseEvent { }
public class OnActivateGamerPerformanceFittingResultWorkflowEvent : BaseEvent { }
public class OnActivateGamerTestingWorkflowEvent : BaseEvent { }
public class OnActivateQuestionnaireWorkflowEvent : BaseEvent { }
public class OnAddTagsToTagGroupEvent : BaseEvent { }
public class OnAnimateMenu : BaseEvent { }
public class OnAutoConnectEvent : BaseEvent { }
public class OnBallLeftDisplay2CullingBoxEvent : BaseEvent { }
public class OnBallTypeSelectedEvent : BaseEvent { }

/// <summary>
/// Stores two brand images, square and banner, with isSquare choosing between them; it starts true.
/// Call order matters: InvokeBool(false) must come before InvokeObject for the image to land in the
/// banner slot, because InvokeObject writes into whichever slot is chosen at that moment.
/// </summary>
public class OnBrandImageImport : BaseEvent
{
    public Action<object, object> doubleObjectEvent;

    public bool isSquare { get; private set; } = true;
    /// <summary>
    /// Computed on each read, so flipping isSquare changes what this returns without reassigning
    /// either image.
    /// </summary>
    public byte[] imageBrand => isSquare ? imageBrandSquare : imageBrandBanner;
    public byte[] imageBrandSquare { get; private set; }
    public byte[] imageBrandBanner { get; private set; }

    public override void InvokeObject(object value)
    {
        if (isSquare)
        {
            // The as cast gives null for anything that is not a byte[], so a wrongly typed value
            // clears the slot instead of throwing.
            imageBrandSquare = value as byte[];
        }
        else
        {
            imageBrandBanner = value as byte[];
        }
        // The slot is updated before base.InvokeObject runs, so anything that call reaches already
        // sees the new image through imageBrand.
        base.InvokeObject(value);
    }

    /// <summary>
    /// Sets both images in one call; a false flag keeps that slot's old value. Example:
    /// InvokeDoubleObject(newSquare, null, true, false) replaces only the square and raises
    /// doubleObjectEvent with (newSquare, old banner). Passing false for both re-sends the current
    /// pair unchanged.
    /// </summary>
    public void InvokeDoubleObject(object square, object banner, bool overwriteSquare = true, bool overwriteBanner = true)
    {
        if (overwriteSquare)
        {
            imageBrandSquare = square as byte[];
        }
        if (overwriteBanner)
        {
            imageBrandBanner = banner as byte[];
        }
        // Subscribers receive the stored slots, not the raw arguments, so each value is a byte[]
        // or null.
        doubleObjectEvent?.Invoke(imageBrandSquare, imageBrandBanner);
    }

    public override void InvokeBool(bool value)
    {
        // Only switches the selector; both stored images stay as they are.
        isSquare = value;
        base.InvokeBool(value);
    }
}
public class OnCameraResizerEvent : BaseEvent { }
public class OnCameraReturned : BaseEvent { }
public class OnCancelLoadingCanvasEvent : BaseEvent { }
public class OnChangeSettingsTagTab : BaseEvent { }
public class OnChangeViewFromBackView : BaseEvent { }

/// <summary>
/// No invoke helper here: publishers call shotSimulationEvent directly and must check it for null
/// themselves.
/// </summary>
public class OnChaseCameraMoveSimulation : BaseEvent
{
    public Action<float, bool> shotSimulationEvent;
}
public class OnChaseCameraSwitchOnPhysics : BaseEvent { }
public class OnClickRemoveSettingsTags : BaseEvent { }
public class OnCloseAnalysisCanvasEvent : BaseEvent { }
public class OnCloseDataTileOptionsEvent : BaseEvent { }
public class OnCloseDropDownMenu : BaseEvent { }
public class OnCloseQuitGameEvent : BaseEvent { }
public class OnCloseReportsEvent : BaseEvent { }
public class OnCloseSecondScreenAdditionalInformation : BaseEvent { }
public class OnCloseViewOptionsEvent : BaseEvent { }
public class OnCloseVirtualKeyboardEvent : BaseEvent { }
public class OnCloseWorkflowEvent : BaseEvent { }
public class OnClubSelectedEvent : BaseEvent { }
public class OnClubToggleChangedEvent : BaseEvent { }
public class OnClubViewResized : BaseEvent { }

/// <summary>
/// As with OnChaseCameraMoveSimulation, publishers invoke colorAction directly.
/// </summary>
public class OnColorPickerSelectedEvent : BaseEvent
{
    public Action<Color> colorAction;
}
public class OnConfirmShotTendention : BaseEvent { }

/// <summary>
/// Two independent channels, one for a Color and string pair and one for an untyped shot group
/// list; each Invoke method raises only its own delegate.
/// </summary>
public class OnCreateShotGroupForPFE : BaseEvent
{
    public Action<Color, string> colorStringsEvent;
    public Action<object> shotGroupListEvent;

    public void InvokeColorString(Color value1, string value2)
    {
        colorStringsEvent?.Invoke(value1, value2);
    }

    public void InvokeShotGroupList(object value)
    {
        shotGroupListEvent?.Invoke(value);
    }
}
public class OnDataTileParametersChangedEvent : BaseEvent { }
public class OnDeclareDisplay2ScreenImpactBoxColliderEvent : BaseEvent { }
public class OnDeclareTerrainBoxColliderEvent : BaseEvent { }
public class OnDestroyConfirmationPanelEvent : BaseEvent { }
public class OnDeviceSettingsOpenEvent : BaseEvent { }
public class OnDisableAutoConnect : BaseEvent { }
public class OnDisplaySettingsReset : BaseEvent { }
public class OnDrivingRangeUnloadedEvent : BaseEvent { }
public class OnEditBallEvent : BaseEvent { }
public class OnEditClubEvent : BaseEvent { }
public class OnEditPlayerEvent : BaseEvent { }
public class OnEditShotEvent : BaseEvent { }
public class OnEditTagGroupsEvent : BaseEvent { }
public class OnEditTagsEvent : BaseEvent { }
public class OnEnableBallLaunch : BaseEvent { }
public class OnEnableLineMovingEvent : BaseEvent { }
public class OnFlightAnimatedEvent : BaseEvent { }
public class OnFlightConfigChangedEvent : BaseEvent { }
public class OnFlightSimulatorInit : BaseEvent { }
public class OnFlightStatusEvent : BaseEvent { }
public class OnGenerateReportsEvent : BaseEvent { }
public class OnHideLoadingCanvasEvent : BaseEvent { }
public class OnHideMainMenuEvent : BaseEvent { }
public class OnHideNumPadEvent : BaseEvent { }

/// <summary>
/// Same shape as DestroyPageEvent: InvokeType&lt;T&gt;() passes typeof(T) to typeEvent.
/// </summary>
public class OnHidePageEvent : BaseEvent
{
    public Action<Type> typeEvent;

    public virtual void InvokeType<T>()
    {
        typeEvent?.Invoke(typeof(T));
    }
}
public class OnTargetModeShotOnTarget : BaseEvent { }
public class OnHoverLowerPanelEvent : BaseEvent { }
public class OnIsometricCameraChangedEvent : BaseEvent { }
public class OnLicenseKeyInvalid : BaseEvent { }
public class OnLoadSceneEvent : BaseEvent { }
public class OnLogoutEvent : BaseEvent { }
public class OnMoveToNextSubworkflowState : BaseEvent { }
public class OnMoveToPreviousSubworkflowState : BaseEvent { }
/// <summary>
/// Takes a Type at runtime instead of a generic parameter, so the target state can come from data
/// rather than being fixed at compile time.
/// </summary>
public class OnMoveToTargetSubworkflowState : BaseEvent
{
    public Action<Type> typeEvent;

    public virtual void InvokeType(Type value)
    {
        typeEvent?.Invoke(value);
    }
}
public class OnNewSessionCloseEvent : BaseEvent { }
public class OnNewSessionOpenEvent : BaseEvent { }
public class OnNewShotGroupCloseEvent : BaseEvent { }
public class OnOpenAnalysisCanvasEvent : BaseEvent { }
/// <summary>
/// The four values reach subscribers unchanged and in order; shot defaults to null, so a call for a
/// shot group alone can omit it.
/// </summary>
public class OnOpenClubsAndTagsSettings : BaseEvent
{
    public Action<int, bool, object, object> openClubsAndTagsmenuEvent;

    public virtual void InvokeOpenClubAndTagMenu(int tabsType, bool isEditing, object shotGroup, object shot = null)
    {
        openClubsAndTagsmenuEvent?.Invoke(tabsType, isEditing, shotGroup, shot);
    }
}
/// <summary>
/// No helper; publishers invoke intAndObjEvent directly with an int and an untyped object.
/// </summary>
public class OnOpenDataTileOptionsEvent : BaseEvent
{
    public Action<int, object> intAndObjEvent;
}
public class OnOpenDropDownMenu : BaseEvent { }
public class OnOpenPlayerSelectionEvent : BaseEvent { }
public class OnOpenQuitGameEvent : BaseEvent { }
public class OnOpenReportsEvent : BaseEvent { }
public class OnOpenSecondScreenAdditionalInformation : BaseEvent { }
public class OnOpenViewOptionsEvent : BaseEvent { }
public class OnOpenVirtualKeyboardEvent : BaseEvent { }
public class OnPreviousStepEvent : BaseEvent { }
public class OnQuitGameEvent : BaseEvent { }
public class OnRecommendedClubSelected : BaseEvent { }
public class OnRecoveryUpdate : BaseEvent { }
public class OnRemoveEndpointsOnLegacyFlightView : BaseEvent { }
public class OnRemoveSecondDisplayParameter : BaseEvent { }
public class OnRemoveTagEvent : BaseEvent { }


/// <summary>
/// Whatever group is passed, empty or not, goes unchanged to nonEmptyRemovalEvent.
/// </summary>
public class OnRemoveTagGroupEvent : BaseEvent
{
    public Action<object> nonEmptyRemovalEvent;

    public void InvokeRemovalConfirmation(object group)
    {
        nonEmptyRemovalEvent?.Invoke(group);
    }
}
public class OnRenameGroupEvent : BaseEvent { }
public class OnReportGenerationEvent : BaseEvent { }
public class OnResetPasswordEvent : BaseEvent { }
public class OnResetViewportPositionEvent : BaseEvent { }
public class OnResizeDataTileStripEvent : BaseEvent { }
public class OnRoomConfigUpdatedEvent : BaseEvent { }
public class OnSecondDisplayClubToggleChanged : BaseEvent { }
public class OnSecondDisplayClubViewScroll : BaseEvent { }
public class OnSecondDisplayDataTileToggleChanged : BaseEvent { }
public class OnSelectPlayerByIDEvent : BaseEvent { }
public class OnSelectViewEvent : BaseEvent { }
public class OnSelectWorkflowEvent : BaseEvent { }
public class OnSessionEndedEvent : BaseEvent { }
public class OnSetActiveShot : BaseEvent { }
public class OnSetAllowShotsStateValue : BaseEvent { }

/// <summary>
/// InvokeWithType&lt;T&gt;() sends typeof(T) through applicationStateEvent, so the state is named
/// by its type.
/// </summary>
public class OnSetAppState : BaseEvent
{
    public Action<System.Type> applicationStateEvent;

    public virtual void InvokeWithType<T>()
    {
        applicationStateEvent?.Invoke(typeof(T));
    }
}
public class OnSetCompareModeSfe : BaseEvent { }

/// <summary>
/// Both arguments are untyped objects; subscribers must cast shots and average back to the types
/// the publisher used.
/// </summary>
public class OnSetGamerTestingDataEvent : BaseEvent
{
    public Action<object, object> gamerTestingEvent;

    public virtual void InvokeGamerTestingEvent(object shots, object average)
    {
        gamerTestingEvent?.Invoke(shots, average);
    }
}
public class OnSetIsometricView : BaseEvent { }
public class OnSetOptimalPerformanceFittingData : BaseEvent { }
public class OnSetShotTreeParameterEvent : BaseEvent { }
public class OnSetSpinnerState : BaseEvent { }
public class OnSetTargetButton : BaseEvent { }
public class OnSettingsCloseEvent : BaseEvent { }
public class OnSettingsOpenEvent : BaseEvent { }
public class OnSetViewportPositionEvent : BaseEvent { }
public class OnSetWorkflowOfHistoryState : BaseEvent { }
public class OnShotClubProcessed : BaseEvent { }
public class OnShotInitialSingleFrameTotalProcessed : BaseEvent { }
public class OnShotSpinProcessed : BaseEvent { }
public class OnShotTaken : BaseEvent { }
public class OnShotTotalProcessed : BaseEvent { }

/// <summary>
/// Remembers the last flags so code can read the tree's state without subscribing; until the first
/// InvokeExpansion it reports expanded and not in motion.
/// </summary>
public class OnShotTreeResizeEvent : BaseEvent
{
    public bool Expanded { get; private set; } = true;
    public bool InMotion { get; private set; } = false;
    public Action<bool, bool> expansionEvent;

    public void InvokeExpansion(bool expand, bool motion)
    {
        // Both properties are set before the delegate runs, so a handler reading Expanded or
        // InMotion sees the values it was just sent.
        Expanded = expand;
        InMotion = motion;
        expansionEvent?.Invoke(expand, InMotion);
    }
}
public class OnShowHideDefaultLayoutUI : BaseEvent { }
public class OnShowIsometricCameraChaseFlight : BaseEvent { }
public class OnShowLoadingCanvasEvent : BaseEvent { }
public class OnShowLowerPanelEvent : BaseEvent { }
public class OnShowMainMenuEvent : BaseEvent { }
public class OnShowNumPadEvent : BaseEvent { }

public class OnShowPageEvent : BaseEvent
{
    public Action<Type, object> showPageWithData;

    /// <summary>
    /// Unlike CreatePageEvent, this exposes only the data-carrying form, and data goes through
    /// unchecked, null included.
    /// </summary>
    public virtual void ShowPage<T>(object data)
    {
        showPageWithData?.Invoke(typeof(T), data);
    }
}

public class OnShowTutorialLinkEvent : BaseEvent
{
    public Action<string, string, bool> openTutorialWindow;

    /// <summary>
    /// Forwards the two strings and the flag to openTutorialWindow in the order given.
    /// </summary>
    public void OpenTutorialWindow(string value1, string value2, bool value3)
    {
        openTutorialWindow?.Invoke(value1, value2, value3);
    }
}
public class OnSwitchPFEMode : BaseEvent { }
public class OnTableParametersChangedEvent : BaseEvent { }
public class OnTagDragEnd : BaseEvent { }
public class OnTargetModeCarryTotalChanged : BaseEvent { }
public class OnTargetModePracticeChangedState : BaseEvent { }
public class OnTargetModeDistanceSet : BaseEvent { }
public class OnTargetModeEnable : BaseEvent { }
public class OnTargetModeHideEditButton : BaseEvent { }
public class OnTargetModeStart : BaseEvent { }
public class OnTargetModeStaticRandomModeChanged : BaseEvent { }
public class OnTargetModeStop : BaseEvent { }
public class OnTargetModeSwitchToTargetModeShotGroup : BaseEvent { }
public class OnTargetModeUpdateRandomTargetPosition : BaseEvent { }
public class OnToggleAddButtonEvent : BaseEvent { }
public class OnToggleAllSettingsTags : BaseEvent { }
public class OnToggleApexGridEvent : BaseEvent { }
public class OnToggleCurveEvent : BaseEvent { }
public class OnToggleDistanceMarkersEvent : BaseEvent { }
public class OnToggleEllipsesEvent : BaseEvent { }
public class OnToggleOfflineEvent : BaseEvent { }
public class OnToggleTagEvent : BaseEvent { }

public class OnToggleTracersEvent : BaseEvent
{
    public bool CompareMode { get; private set; }

    /// <summary>
    /// Overrides InvokeBool to store the value as CompareMode, then raises boolEvent directly
    /// instead of calling base.InvokeBool.
    /// </summary>
    public override void InvokeBool(bool value)
    {
        // Stored before raising, so handlers reading CompareMode see the new value.
        CompareMode = value;
        boolEvent?.Invoke(value);
    }
}
public class OnUnloadSceneEvent : BaseEvent { }

/// <summary>
/// Carries its payload as a public field that publishers set and readers fetch; it adds no delegate
/// of its own.
/// </summary>
public class OnUpdateImpactEvent : BaseEvent
{
    public ImpactData ImpactData;
}

public class OnUpdateLicenseForPFE : BaseEvent { }
public class OnUpdateNetworkPlayer : BaseEvent { }
public class OnUpdatePlayerSelectionData : BaseEvent { }
public class OnUpdateSfeObservables : BaseEvent { }
public class OnViewSizeChangedEvent : BaseEvent { }
public class OnWorldToScreenSpaceAnchorAddedEvent : BaseEvent { }
public class OpenBrandManagementTabEvent : BaseEvent { }
public class RemoveOptimalShotEvent : BaseEvent { }
public class SelectGaugeTileOnSummary : BaseEvent { }
public class SendRecommendationDataToFSXLiveServerEvent : BaseEvent { }
public class SetCameraController : BaseEvent { }
public class SetCurrentViewParentEvent : BaseEvent { }
public class SetImprovementOpportunityEvent : BaseEvent { }
public class SetLowerPanelTilesEvent : BaseEvent { }
public class SetNextGaugeTileOnSummary : BaseEvent { }
public class SetPreviousGaugeTileOnSummary : BaseEvent { }
public class SetSfeCameraPositionEvent : BaseEvent { }

public class SimulateNormalizationShot : BaseEvent
{
    public Action<object, float, float, float> shotEvent;

    /// <summary>
    /// Arguments go out in the order baseShot, ballSpeed, ballBackspin, ballLaunchAngle; since the
    /// three floats share a type, a listener that reorders them compiles but reads the wrong
    /// values.
    /// </summary>
    public virtual void InvokeShot(object baseShot, float ballSpeed, float ballBackspin, float ballLaunchAngle)
    {
        shotEvent?.Invoke(baseShot, ballSpeed, ballBackspin, ballLaunchAngle);
    }
}

public class SimulatePerformanceFittingShot : BaseEvent
{
    public Action<object, object> shotEvent;

    /// <summary>
    /// Passes average and optimal values as untyped objects, in that order.
    /// </summary>
    public virtual void InvokeShot(object avgValues, object optimalValues)
    {
        shotEvent?.Invoke(avgValues, optimalValues);
    }
}
public class StartCollapsingLowerPanelEvent : BaseEvent { }
public class StopAllChaseCameraCoroutinesEvent : BaseEvent { }
public class SwapViewWithParent : BaseEvent { }
public class TableLoadingStateEvent : BaseEvent { }
public class UpdateGreenPositionEvent : BaseEvent { }
public class UpdateReportTypeEvent : BaseEvent { }
public class ViewLocalClubRecommendationsEvent : BaseEvent { }
