using UnityEngine;
using System;
using Zenvoro;

namespace Zenvoro.Content
{
    /// <summary>
    /// Anim event data.
    /// </summary>
    public class AnimEventData 
        : IAnimEventData {

        private int KeyFrameVal;
        private string AnimNameVal;
        private string FunctionNameVal;
        /// <summary>
        /// Nullable so that an unset int parameter differs from an explicit 0; HasIntParam checks
        /// HasValue, and the float field works the same way.
        /// </summary>
        private int? IntVal;
        private float? FloatVal;
        /// <summary>
        /// For the string and object parameters, null itself marks absence, so setting either one
        /// to null is the same as resetting it.
        /// </summary>
        private string StringVal;
        private UnityEngine.Object ObjectVal;

        public AnimEventData() { }

        public int KeyFrame
        {
            get
            {
                return KeyFrameVal;
            }
        }

        public string AnimName
        {
            get
            {
                return AnimNameVal;
            }
        }

        public string FunctionName
        {
            get
            {
                return FunctionNameVal;
            }
        }

        public bool HasIntParam
        {
            get 
            {
                return IntVal.HasValue;
            }
        }

        public bool HasFloatParam
        {
            get
            {
                return FloatVal.HasValue;
            }
        }

        public bool HasStringParam
        {
            get
            {
                return StringVal != null;
            }
        }

        public bool HasObjectParam
        {
            get
            {
                return ObjectVal != null;
            }
        }

        public int IntParam
        {
            get
            {
                // Returns 0 when no int parameter is set, so callers must check HasIntParam before
                // treating 0 as a real value; FloatParam behaves the same way.
                return IntVal ?? 0;
            }
        }

        public float FloatParam
        {
            get
            {
                return FloatVal ?? 0;
            }
        }

        public string StringParam
        {
            get
            {
                return StringVal;
            }
        }

        public UnityEngine.Object ObjectParam
        {
            get
            {
                return ObjectVal;
            }
        }

        /// <summary>
        /// Clears only the four optional parameters; the key frame, animation name and function
        /// name keep their values.
        /// </summary>
        public void ResetData()
        {
            IntVal = null;
            FloatVal = null;
            StringVal = null;
            ObjectVal = null;
        }

        public void SetKeyFrame(int toVal)
        {
            KeyFrameVal = toVal;
        }

        public void SetAnimName(string toVal)
        {
            AnimNameVal = toVal;
        }

        public void SetFunctionName(string toVal)
        {
            FunctionNameVal = toVal;
        }

        public void SetIntParam(int toVal)
        {
            IntVal = toVal;
        }

        public void SetFloatParam(float toVal)
        {
            FloatVal = toVal;
        }

        public void SetStringParam(string toVal)
        {
            StringVal = toVal;
        }

        public void SetObjectParam(UnityEngine.Object toVal)
        {
            ObjectVal = toVal;
        }

        public void ResetIntParam()
        {
            IntVal = null;
        }

        public void ResetFloatParam()
        {
            FloatVal = null;
        }

        public void ResetStringParam()
        {
            StringVal = null;
        }

        public void ResetObjectParam()
        {
            ObjectVal = null;
        }

        /// <summary>
        /// Counts the optional parameters currently present, from 0 to 4. For example, an event
        /// with only an int and a string parameter set returns 2.
        /// </summary>
        public int ParamCount
        {
            get
            {
                int result = 0;

                if (HasIntParam)
                {
                    result += 1;
                }
                if (HasFloatParam)
                {
                    result += 1;
                }
                if (HasStringParam)
                {
                    result += 1;
                }
                if (HasObjectParam)
                {
                    result += 1;
                }

                return result;
            }
        }
    }
}
