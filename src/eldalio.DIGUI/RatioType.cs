/*
 * Lists the ways a layout can scale to match an aspect ratio.
 */
using UnityEngine;
using eldalio.Operations;
using eldalio.DIGUI;
using UnityEngine.EventSystems;

namespace eldalio.DIGUI {
	public enum RatioType { None, XScaleDominant, YScaleDominant, AspectFit, AspectFill }
}
