/*
 * Holds shader property values and applies them to a Unity Material. MaterialProperty stores one
 * boxed value and works out its type from that value's runtime type. It falls back to a stored
 * type when the value is null or of an unrecognized type, and Apply writes it only when the
 * material has that property name. MaterialConfig keeps properties in a lazily created list keyed
 * by name, where adding a property replaces any existing one with the same name. Both are structs:
 * a property added to the list is a boxed copy, and copies of a MaterialConfig share the list once
 * it exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Zenvoro.Content {
	/// <summary>
	/// A value stored in an IMaterialProperty list is a boxed copy, so later SetData calls on the
	/// original do not change it.
	/// </summary>
	public struct MaterialProperty : IMaterialProperty {
		public string Name;
		private object data;
		private MaterialPropertyType fallbackType;
		
		/// <summary>
		/// No data. Type stays Unknown until a fallback type is set.
		/// </summary>
		public MaterialProperty(string name) : this (name, (object)null) {}
		public MaterialProperty(string name, float val) : this (name, (object)val) {}
		public MaterialProperty(string name, Color val) : this (name, (object)val) {}
		public MaterialProperty(string name, Vector4 val) : this (name, (object)val) {}
		public MaterialProperty(string name, Texture val) : this (name, (object)val) {}
		public MaterialProperty(string name, Cubemap val) : this (name, (object)val) {}

		private MaterialProperty(string name, System.Object data) {
			this.Name = name;
			this.data = data;
			this.fallbackType = MaterialPropertyType.Unknown;
		}
		
		string IMaterialProperty.Name {
			get { return this.Name; }
		}

        /// <summary>
        /// When set, the type will be forced to that type (if possible; see SetFallbackType)
        /// </summary>
        public void SetRawData(object val) {
            // Replaces only the value and keeps the fallback type.
            this.data = val;
        }
        /// <summary>
        /// When set, the type will be forced to that type (if possible)
        /// </summary>
        public void SetRawData(object val, MaterialPropertyType toType) {
            // toType does not convert val. It is used only when val is null or of an unrecognized
            // type.
            this.data = val;
            this.fallbackType = toType;
        }
        public void SetFallbackType(MaterialPropertyType toType) {
            this.fallbackType = toType;
        }

		public void SetData(float val) { this.data = val; }
		public void SetData(Color val) { this.data = val; }
		public void SetData(Vector4 val) { this.data = val; }
		public void SetData(Texture val) { this.data = val; }
		public void SetData(Cubemap val) { this.data = val; }

		public void ClearData() { this.data = null; }

		public MaterialPropertyType Type {
			get { return this.CalculateType(); }
		}
		public float ValF {
			// A value of another type reads as 0, and the accessors below likewise return zero or
			// null.
			get { return this.data is float ? (float)this.data : 0f; }
		}
		public Color ValCol {
			get { return this.data is Color ? (Color)this.data : new Color(0f, 0f, 0f, 0f); }
		}
		public Vector4 ValVec {
			get { return this.data is Vector4 ? (Vector4)this.data : new Vector4(0f, 0f, 0f, 0f); }
		}
		public Texture ValTex {
			get { return this.data as Texture; }
		}
		public Cubemap ValCube {
			get { return this.data as Cubemap; }
		}
        
		public void Apply(Material toMat) {
			//only applicable if the material has the property!
			if (toMat.HasProperty(this.Name)) {
				// Unknown and any other type are skipped without error. Texture2D covers any
				// Texture that is not a Cubemap.
				switch (this.Type) {
				case MaterialPropertyType.Float:
					toMat.SetFloat(this.Name, this.ValF);
					break;
				case MaterialPropertyType.Color:
					toMat.SetColor(this.Name, this.ValCol);
					break;
				case MaterialPropertyType.Vector:
					toMat.SetVector(this.Name, this.ValVec);
					break;
				case MaterialPropertyType.Texture2D:
					toMat.SetTexture(this.Name, this.ValTex);
					break;
				case MaterialPropertyType.Cubemap:
					toMat.SetTexture(this.Name, this.ValCube);
					break;
				default:
					break;
				}
			}
		}
		
		private MaterialPropertyType CalculateType() {
            if (this.data != null)
            {
                if (this.data is float)
                {
                    return MaterialPropertyType.Float;
                }
                else if (this.data is Color)
                {
                    return MaterialPropertyType.Color;
                }
                else if (this.data is Vector4)
                {
                    return MaterialPropertyType.Vector;
                }
                else if (this.data is Cubemap)
                {
                    return MaterialPropertyType.Cubemap;
                }
                else if (this.data is Texture)
                {
                    return MaterialPropertyType.Texture2D;
                }
            }
            // For example, null data with a Float fallback reports Float, and Apply then sets 0.
            return this.fallbackType;
		}
	}

	public struct MaterialConfig : IComponentConfig, IMaterialConfig {
        /// <summary>
        /// Null until the first add. Copies of this struct made before then do not share the list
        /// created later.
        /// </summary>
        private List<IMaterialProperty> properties;

        public string Name { get; set; }
        public string ShaderName { get; set; }
        IMaterialProperty[] IMaterialConfig.Properties
        {
            get
            {
                // Returns a new array on each read, so editing the array does not change the
                // config.
                return this.properties == null ? new IMaterialProperty[0] : this.properties.ToArray();
            }
        }
        public void ApplyProperties(Material toMat)
        {
            if (toMat == null)
            {
                return;
            }
            if (this.properties == null)
            {
                return;
            }
            foreach (var p in this.properties)
            {
                if (p == null)
                {
                    continue;
                }
                p.Apply(toMat);
            }
        }
        public void ApplyProperty(Material toMat, string propertyName)
        {
            // Does nothing when the name is not found or the material is null.
            var foundProperty = this.GetProperty(propertyName);
            if (foundProperty != null && toMat != null)
            {
                foundProperty.Apply(toMat);
            }
        }
        public void AddProperty(IMaterialProperty property)
        {
            if (property != null)
            {
                //if the property already exists, overwrite it.
                this.RemoveProperty(property.Name);
                if (this.properties == null)
                {
                    this.properties = new List<IMaterialProperty>();
                }
                this.properties.Add(property);
            }
        }
        public void RemoveProperty(string name)
        {
            // GetProperty returns null when the name is absent or the list does not exist, and
            // removing null from the list changes nothing.
            this.RemoveProperty(this.GetProperty(name));
        }
        public void RemoveProperty(IMaterialProperty property)
        {
            if (this.properties != null)
            {
                this.properties.Remove(property);
            }
        }
        public void SetProperties(IMaterialProperty[] toProperties)
        {
            // The list is cleared in place, so copies that share it see the change. Because
            // entries go through AddProperty, a later duplicate name replaces an earlier one:
            // [a=1, a=2] leaves only a=2.
            if (this.properties != null)
            {
                this.properties.Clear();
            }
            if (toProperties != null)
            {
                for (int i = 0; i < toProperties.Length; i++)
                {
                    this.AddProperty(toProperties[i]);
                }
            }
        }

        public IMaterialProperty GetProperty(string forName)
        {
            if (this.properties != null)
            {
                // Returns the first entry whose name matches exactly, including case.
                return this.properties.FirstOrDefault((p) => {
                        return p.Name == forName;
                    });
            }
            return null;
        }
    }
}
