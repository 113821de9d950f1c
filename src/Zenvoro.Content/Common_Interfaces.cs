using System;
using UnityEngine;
using eldalio.Operations;
using Zenvoro.Content.ARP;

namespace Zenvoro.Content
{
    /// <summary>
    /// Values start at 1, so default(UnityPathType) is 0 and matches no member.
    /// </summary>
    public enum UnityPathType
    {
        StreamingAssets = 1,
        TempCache = 2,
        Assets = 3,
        Project = 4
    }

    public enum PanoType
    {
        Default,
        Sphere,
        Cylinder
    }

    /// <summary>
    /// Unknown is 0, so an unset ViewType reads as Unknown.
    /// </summary>
    public enum ViewType
    {
        Unknown = 0,
        StandardCamera,
        Vuforia,
        Empty        
    }

    /// <summary>
    /// Selects which Val property of an IMaterialProperty holds the value. Unknown is 0, the
    /// default.
    /// </summary>
    public enum MaterialPropertyType
    {
        Unknown = 0,
        Float,
        Color,
        Vector,
        Texture2D,
        Cubemap
    }

    /// <summary>
    /// Marker interface with no members. It lets unrelated configs share arrays such as
    /// ComponentConfigs.
    /// </summary>
    public interface IComponentConfig 
    { 
    }

    /// <summary>
    /// Each part is nullable so a config can leave it unset.
    /// </summary>
    public interface ITransformConfig : IComponentConfig
    {
        Vector3?    Position { get; }
        Quaternion? Rotation { get; }
        Vector3?    Scale { get; }
    }

    public interface IViewConfig
    {
        string         Name    { get; }
        ViewType       Type    { get; }
        bool           CanReuseViewer { get; }
        /// <summary>
        /// Nullable so the config can leave input support unspecified, unlike CanReuseViewer.
        /// </summary>
        bool?          SupportsInput { get; }
    }

    public interface IViewConfig_StandardCamera : IViewConfig
    {
        bool             ShouldGenerateCamera { get; }
        ITransformConfig TransformConfig { get; }
        ICameraConfig    CameraConfig { get; }
        IGyroConfig      GyroConfig { get; }
        IComponentConfig[] ComponentConfigs { get; }
    }


    public interface IContentConfig_WebPage : IContentConfig
    {
    }

    public interface IViewConfig_Vuforia : IViewConfig
    {
        IContentConfig_QCARDataset[] DataSetConfigs { get; }
        IContentConfig_WebPage       OverlayConfig { get; }
        string[]                     XMLFilepaths { get; }
        string[]                     DatFilepaths { get; }
        string                       OverlayURL { get; }
    }

    /// <summary>
    /// Implemented by CardboardVRCamController, whose Unload destroys the viewer object and
    /// restores the frame rate.
    /// </summary>
    public interface IUnloadableCameraController
    {
        void Unload();
    }

    public interface IWebCamConfig : IComponentConfig
    {
        bool?   AutoEnable { get; }
        bool?   FlipX { get; }
        bool?   FlipY { get; }
    }

    public interface IWebCamController : ICameraController
    {
        bool  Enabled { get; set; }
    }

    public interface IVRCamConfig : IComponentConfig
    {
        bool?     StereoAsDefault { get; }
        string[]  SDKs { get; }
    }

    /// <summary>
    /// In CardboardVRCamController the two mode events fire only when the state actually changes,
    /// and they pass the new state. The click event is raised only while head tracking is on.
    /// </summary>
    public interface IVRCamController : ICameraController
    {
        string      SDKName { get; }
        bool        StereoEnabled { get; set; }
        bool        HeadTrackingEnabled { get; set; }

        event Action<IVRCamController, bool> HeadTrackingModeChangedEvent;
        event Action<IVRCamController, bool> StereoModeChangedEvent;
        event Action VRDeviceClickTriggeredEvent;
    }

    public interface ISceneContentInteraction
    {
        ISimpleOp GetUnloadOp();
    }

    public interface ISceneContentInteraction_RequestBroadcaster
    {
        event InteractionRequestHandler InteractionRequest;
    }

    public interface ISceneContentInteraction_EventBroadcaster
    {
        event InteractionEventHandler InteractionEvent;
    }

    public interface ISceneContentInteraction_Audio
    {
        void PlaySound();
        void PauseSound();
        void StopSound();
    }

    public interface ISceneContentInteraction_AssetBundle
    {
    }

    public interface ISceneContentInteraction_Video : ISceneContentInteraction
    {
        bool IsFullScreenVideo { get; }

        event Action VidStartedEvent;
        event Action VidStoppedEvent;
        event Action VidFinishedEvent;

        /// <summary>
        /// With the default canResume=true, the caller asks to continue from the paused position.
        /// </summary>
        void PlayVideo(bool canResume=true);
        void PauseVideo();
        void StopVideo();
    }

    public interface ISceneContentInteraction_Transform
    {
        void SetParent(Transform toParent);
        void SetActive(bool state);
        void SetActive(string childPath, bool state);
    }

    public interface ISceneContentInteraction_Anim
    {
        event AnimSequence_StartedAnimDelegate AnimationStartedEvent;
        event AnimSequence_FinishedAnimDelegate AnimationFinishedEvent;

        void PlayAnim(string name, bool playNow);
    }


    /// <summary>
    /// Contents form a tree through Parent and Children. ContentLevel is the content's level value.
    /// </summary>
    public interface ISceneContent
    {
        event SceneContentInteractionDelegate 		   ContentInteractionEvent;
        event SceneContentInteractionRequestDelegate   ContentInteractionRequest;

        string Name { get; }
        string FullPath { get; }
        string InstanceID { get; }

        bool IsActive { get; set; }
        int  ContentLevel { get; }

        bool CanHandleInteraction(string categoryName);
        /// <summary>
        /// parameters is params, so callers may pass none and get an empty array.
        /// </summary>
        bool InteractionRequest(string categoryName, string methodName, params object[] parameters);

        bool CanHandleInteraction(bool targetParent, string childrenSearchPattern, string categoryName);
        bool InteractionRequest(bool targetParent, string childrenSearchPattern, string categoryName, string methodName, params object[] parameters);

        IContentUnloadOp GetUnloadOp();

        ISceneContent Parent { get; set; }
        ISceneContent[] Children { get; }
        ISceneContent FindChild(string name);
        ISceneContent[] FindChildren(string name);
        void AddChild(ISceneContent content);
        void RemoveChild(ISceneContent content);
    }

    public interface ISceneContent_GameObject : ISceneContent
    {
        GameObject GameObject { get; }
    }


    /// <summary>
    /// Both an IEnumerator and a load op, so it can be stepped like the installer's operation.
    /// </summary>
    public interface ISceneContentLoadOp : System.Collections.IEnumerator, IContentLoadOp, ICompletionChecker
    {
        SceneContent LoadedContent { get; }
    }

    public interface ISceneViewer : eldalio.Modules.IBasicModule, eldalio.Modules.ILoaderModule
    {
        event SceneViewerTrackingSceneStateChanged TrackingSceneStateChangedEvent;
        event SceneViewerControllerEvent OnControllerEvent;

        IViewConfig Config { get; }
        
        bool CanHandleConfig(IViewConfig config);

        bool IsTrackingScene { get; }

        void            SetRenderLayers(LayerMask layers);
        Camera          GetPrimaryCam();

        bool             HasController(string categoryName);
        bool             HasControllerValue(string categoryName, string fieldName);
        T                GetControllerValue<T>(string categoryName, string fieldName);
    }


    /// <summary>
    /// Interaction events identify the sender, a category and an event or method name. Any extra
    /// arguments go in parameters.
    /// </summary>
    public delegate void InteractionEventHandler        (ISceneContentInteraction fromInteraction, string category, string eventName, params object[] parameters);
    public delegate void InteractionRequestHandler      (ISceneContentInteraction fromInteraction, string forContentName, string category, string methodName, params object[] parameters);

    public delegate void SceneContentDelegate            (ISceneContent content);
    public delegate void SceneContentInteractionDelegate (ISceneContent content, string category, string eventName, params object[] parameters);
    public delegate void SceneContentInteractionRequestDelegate (ISceneContent fromContent, string forContentName, string category, string methodName, params object[] parameters);
    public delegate void SceneViewerTrackingSceneStateChanged (ISceneViewer viewer, bool isTrackingScene);
    public delegate void SceneViewerControllerEvent      (ISceneViewer viewer, string category, string eventName, params object[] parameters);

    public delegate void TargetChangedDelegate           (ITarget newTarget, ITarget prevTarget);
    public delegate void TargetStateDelegate             (ITarget target);
    public delegate void TrackingModeChangedDelegate     (ITarget target);
    public delegate void TrackingDelegate                (ITarget target, Zenvoro.AR.IARTrackable trackable);


    /// <summary>
    /// Codes are grouped by stage: 100–107 for init failures, 200–206 for load failures. None is 0
    /// and Unknown is -1, so a new code belongs in its stage's range.
    /// </summary>
    public enum ViewerErrorCode : int
    {
        Unknown = -1,
        None = 0,
        Generic = 1,
        Init_GenericError = 100,
        Init_UnknownError = 101,
        Init_ViewerNotSupported = 102,
        Init_LicenceKeyInvalid = 103,
        Init_LicenceKeyMissing = 104,
        Init_CameraAccessDenied = 105,
        Init_NetworkNotFound = 106,
        Init_HardwareNotSupported = 107,
        Load_GenericError = 200,
        Load_UnknownError = 201,
        Load_NoConfigProvided = 202,
        Load_InvalidConfig = 203,
        Load_ContentNotSupported = 204,
        Load_ContentInvalid = 205,
        Load_NoContentFound = 206
    }


    public delegate void SceneViewerCreated              (ISceneViewerManager manager);
    public delegate void SceneViewerWillDestroy          (ISceneViewerManager manager, ISceneViewer forViewer);
    public delegate void SceneViewerDestroyed            (ISceneViewerManager manager);
    public delegate void SceneViewerSwitched             (ISceneViewerManager manager, ISceneViewer prevViewer);
    public delegate void SceneViewerSwitchFailed         (ISceneViewerManager manager, ISceneViewer prevViewer, IViewConfig toConfig);


    /// <summary>
    /// Holds both a default and a current rule set. SetCurrentRules changes only the current one.
    /// </summary>
    public interface ITarget
    {
        string ID { get; }
        string Name { get; }
        string DisplayName { get; }
        string RelevantContentName { get; }
        ITrackingRules DefaultRules { get; }
        ITrackingRules CurrentRules { get; }

        void ResetCurrentRules();
        void SetCurrentRules(ITrackingRules toRules);
    }

    public interface ITargetCollection
    {
        string ID { get; }
        string Name { get; }
        string DisplayName { get; }
        ITarget[] Targets { get; }
    }

    public interface ITrackingRules
    {
        bool CanBeReplacedByOtherModule { get; }
        bool DeactivateOnTrackingLost { get; }
    }

    public interface IMaterialConfig : IComponentConfig
    {
        string Name { get; }
        string ShaderName { get; }
        IMaterialProperty[] Properties { get; }

        void ApplyProperties(Material toMat);
    }

    /// <summary>
    /// Type says which one of ValF, ValCol, ValVec, ValTex or ValCube carries the value. The others
    /// are not meaningful for that property.
    /// </summary>
    public interface IMaterialProperty
    {
        string               Name { get; }
        MaterialPropertyType Type { get; }
        float                ValF { get; }
        Color                ValCol { get; }
        Vector4              ValVec { get; }
        Texture              ValTex { get; }
        Cubemap              ValCube { get; }

        void Apply(Material toMat);
    }

    public interface IMarkerConfig : IComponentConfig
    {
        string    MarkerName { get; }
        string    DisplayName { get; }
        string    RelevantARPName { get; }
        Vector3   RelativePivotPoint { get; }
        Quaternion Rotation { get; }
        bool CanBeReplacedByOtherModule { get; }
        bool DeactivateOnTrackingLost { get; }
    }

    /// <summary>
    /// Uses new to hide the read-only members of IMarkerConfig with settable ones. A class property
    /// with get and set, as in MarkerConfig, satisfies both.
    /// </summary>
    public interface IMarkerConfigController : IComponentConfig, IMarkerConfig
    {
        new bool CanBeReplacedByOtherModule { get; set; }
        new bool DeactivateOnTrackingLost { get; set; }
    }

    // 2D planes, or cylinders pivoted at scene center
    public interface IPrimitiveMeshConfig
    {
    }

    /// <summary>
    /// Every size and layout value is nullable so the config can leave it unset.
    /// </summary>
    public interface IPlaneMeshConfig : IComponentConfig, IPrimitiveMeshConfig
    {
        string    Name { get; }
        int?      Rows { get; }
        int?      Cols { get; }
        float?    AspectRatio { get; }
        float?    Width { get; }
        float?    Height { get; }
        Vector2?  Pivot { get; }
        bool?     HasCollider { get; }
        ITransformConfig TransformConfig { get; }
        IMaterialConfig  MaterialConfig { get; }
    }

    /// <summary>
    /// Marker interface with no members. It exists only to constrain the factory type parameter.
    /// </summary>
    public interface IGenericFactoryProduct
    {
    }

    // Main product interface
    public interface IGenericFactory<T>
        where T : IGenericFactoryProduct
    {
        /// <summary>
        /// Returns true if this factory can handle a given condition, for example, a string-based filepath
        /// </summary>
        bool CanHandle(string condition);

        /// <summary>
        /// Return true if an object is a valid product of this factory.
        /// </summary>
        bool IsValidProduct(object product);

        /// <summary>
        /// Create a product, for example, from a filepath
        /// </summary>
        T CreateProduct(string condition);

        /// <summary>
        /// Destroys a product, but should not actually delete the created object.  That's handled by whatever process caused it to be created.
        /// </summary>
        void DestroyProduct(T product);
    }

    // Overlay interface
    public interface IGenericFactoryOverlay<T>
        where T : IGenericFactoryProduct
    {
        /// <summary>
        /// returns true if this factory can handle a given condition, i.e. a provided string-based filepath
        /// </summary>
        bool CanAddOverlay(T forProduct);

        /// <summary>
        /// Create an overlay for a product, for example, to track statistics on a product's parts.
        /// </summary>
        bool AddOverlay(T forProduct);

        /// <summary>
        /// Destroy an overlay for a product.
        /// </summary>
        void DestroyOverlay(T forProduct);
    }

    // Optional, factory-wide statistics
    public interface IGenericFactoryStats
    {
        /// <summary>
        /// How many products has this factory created?
        /// </summary>
        int ProductCount { get; }

        /// <summary>
        /// How many products created by this factory are active?
        /// </summary>
        int ActiveProductCount { get; }
    }

    /// <summary>
    /// Paths are resolved against one of the UnityPathType prefixes. The methods return arrays
    /// because one logical path may map to several locations.
    /// </summary>
    public interface IUnityPath
    {
        /// <summary>
        /// Any Unity path will have access to Assets, StreamingAssets, and TempCache prefixes.
        /// </summary>
        UnityPathType Type { get; }

        /// <summary>
        /// This will always return an array, even if its just one string.  When multiple strings are present, 
        /// as in a case of an asset path having different localizations, it will return directories for all 
        /// languages.
        /// </summary>
        string[] GetDirectoryPaths(params string[] subDirectories);

        /// <summary>
        /// Return a version of this path with a different path prefix.  This will always return an array, even
        /// if its just one string.
        /// </summary>
        string[] GetDirectoryPaths(UnityPathType usingType, params string[] subDirectories);

        /// <summary>
        /// This will always return an array, even if its just one string.  When multiple strings are present, 
        /// as in a case of an asset path having different localizations, it will return directories for all 
        /// languages.
        /// </summary>
        string[] GetFilePaths(params string[] subDirectoriesThenFile);

        /// <summary>
        /// Return a version of this path with a different path prefix.  This will always return an array, even
        /// if its just one string.
        /// </summary>
        string[] GetFilePaths(UnityPathType usingType, params string[] subDirectoryThenFile);
    }

    public interface IZipPackOp
    {
        string ZipFilePath { get; }
    }

    public interface IZipUnpackOp
    {
        string UnzipDirectory { get; }
        string[] UnpackedFilePaths { get; }
    }

    /// <summary>
    /// MinorNumber is nullable, so a build number may have a major part only.
    /// </summary>
    public interface IMajMinBuildInfo
    {
        int MajorNumber { get; }
        int? MinorNumber { get; }

        bool Compare(IMajMinBuildInfo other, ComparisonOperator cmp);


        bool LooseCompare(IMajMinBuildInfo other, ComparisonOperator cmp);
    }
}
