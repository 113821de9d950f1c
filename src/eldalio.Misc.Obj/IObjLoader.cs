using UnityEngine;
using eldalio.Operations;

namespace eldalio.Misc.Obj {
  public interface iLoadedObjContainer {
    GameObject GameObject { get;}

    IObj ObjInfo { get;}

    IObjMtl[] MtlInfos { get;}
  }


  public interface IObjLoader : ISimpleOp<IObjLoader> {
    iLoadedObjContainer[] LoadedObjs { get; }
  }
}
