using UnityEngine;
using eldalio.Operations;
using eldalio.DIGUI;
using eldalio.UIFramework;
using eldalio.MVC;
using eldalio.UIFramework.Controllers;
using eldalio.UIFramework.Root;
using UnityEngine.EventSystems;

namespace eldalio.DIGUI {
	public enum RatioType { None, XScaleDominant, YScaleDominant, AspectFit, AspectFill }
}
