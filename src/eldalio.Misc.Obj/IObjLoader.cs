using UnityEngine;
using eldalio.Operations;

namespace eldalio.Misc.Obj {
  /// <summary>
  /// One built object: MtlInfos follows the order of the object's sub-meshes and shared materials.
  /// </summary>
  public interface ILoadedObjContainer {
    GameObject GameObject { get;}

    IObj ObjInfo { get;}

    IObjMtl[] MtlInfos { get;}
  }


  /// <summary>
  /// The load runs as a stepped operation, and LoadedObjs is filled only by its last step.
  /// </summary>
  public interface IObjLoader : ISimpleOp<IObjLoader> {
    ILoadedObjContainer[] LoadedObjs { get; }
  }
}
