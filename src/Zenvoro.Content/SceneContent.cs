/*
 * A base for scene content nodes arranged in a parent/child tree, each holding a list of
 * interaction objects that do the actual work (transform, animation, video, audio, web, panorama).
 * Callers send a category and a method name, either to the node itself or to descendants picked by
 * a slash-separated search pattern, and the node dispatches to its first interaction of the
 * matching interface. Events and requests raised by interactions and by child nodes are re-raised
 * on the node, so they bubble up the tree. The Parent setter and AddChild/RemoveChild call each
 * other to keep both links in step. Unloading steps through interactions, then children, then the
 * subclass's own UnloadLogic.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using eldalio.Operations;

using Zenvoro.Misc;

namespace Zenvoro.Content
{
	public abstract class SceneContent : ISceneContent
	{
		protected string name;
		
		//bubbles up if unhandled last level (configs) at ~ 0
		protected int contentLevel;
		
		//specific to the content
		protected List<ISceneContentInteraction> interactions;
		
		/// <summary>
		/// Only written by the Parent setter; AddChild sets it through that setter.
		/// </summary>
		private ISceneContent parent;
		/// <summary>
		/// Null until the first child is added and set back to null when the last one is removed,
		/// so readers must allow for null.
		/// </summary>
		protected List<ISceneContent> children;
		
		protected SceneContent()
		{
			// Set once per instance by joining the object's hash code and a new GUID written as 32
			// hex digits without hyphens, so two instances with equal hash codes still get
			// different IDs.
			InstanceID = GenerateInstanceID(this);
		}
		
		/// <summary>
		/// Both events start with an empty handler so they can be raised without a null check.
		/// </summary>
		public event SceneContentInteractionDelegate ContentInteractionEvent = delegate{};
		public event SceneContentInteractionRequestDelegate ContentInteractionRequest = delegate{};
		
		
		
		//Identification ==
		private static string GenerateInstanceID(ISceneContent forContent)
		{
			int hash = forContent.GetHashCode();
			string guid = Guid.NewGuid().ToString("N");
			return string.Format("{0}_{1}", hash, guid);
		}
		
		public virtual void SetName(string name)
		{
			this.name = name;
		}
		
		public virtual void SetContentLevel(int level)
		{
			contentLevel = level;
		}
		
		
		//Interactions ==
		public void AddSceneContentInteraction(ISceneContentInteraction interaction)
		{
			if (interaction == null)
				return;
				
			// The list is created on the first add.
			if (interactions == null)
				interactions = new List<ISceneContentInteraction>();
			
			// A duplicate by Contains is ignored, so its broadcaster events are never subscribed
			// twice.
			if (!interactions.Contains(interaction))
			{
				// Broadcasting interactions are hooked so their events and requests are re-raised
				// by this content through OnContentInteraction and OnContentInteractionRequest.
				if (interaction is ISceneContentInteraction_EventBroadcaster)
					((ISceneContentInteraction_EventBroadcaster)interaction).InteractionEvent += OnContentInteraction;
					
				if (interaction is ISceneContentInteraction_RequestBroadcaster)
					((ISceneContentInteraction_RequestBroadcaster)interaction).InteractionRequest += OnContentInteractionRequest;
					
				interactions.Add(interaction);
			}
		}
		
		public ISceneContentInteraction[] GetSceneContentInteractions()
		{
			// Returns a copy, so callers cannot alter the internal list, and an empty array rather
			// than null when there are none.
			return interactions != null ? interactions.ToArray() : new ISceneContentInteraction[0];
		}
		
		public TInteraction[] GetSceneContentInteractions<TInteraction>() where TInteraction : ISceneContentInteraction
		{
			if (interactions == null || interactions.Count == 0)
				return new TInteraction[0];
				
			// Matches by runtime type and keeps add order, so the first element is the earliest
			// added interaction of that type.
			List<TInteraction> typedInteractions = new List<TInteraction>(interactions.Count);
			for (int i=0; i<interactions.Count; i++)
			{
				if (interactions[i] is TInteraction)
					typedInteractions.Add((TInteraction)interactions[i]);
			}
			
			return typedInteractions.ToArray();
		}
		
		public TInteraction GetFirstSceneContentInteraction<TInteraction>() where TInteraction : ISceneContentInteraction
		{
			TInteraction[] typedInteractions = GetSceneContentInteractions<TInteraction>();
			// For interface or class types the default is null when nothing matches.
			return typedInteractions.Length > 0 ? typedInteractions[0] : default(TInteraction);
		}
		
		
		//Children ==
		public void AddChild(ISceneContent child)
		{
			if (child == null)
				return;
				
			if (children == null)
				children = new List<ISceneContent>();
				
			// Hooks the child's events and lists it before setting child.Parent; that setter calls
			// AddChild on this again, which stops at this Contains check.
			if (!children.Contains(child))
			{
				child.ContentInteractionEvent += OnChildContentInteractionEvent;
				child.ContentInteractionRequest += OnChildContentInteractionRequest;
				
				children.Add(child);
				
				child.Parent = this;
			}
		}
		
		public void RemoveChild(ISceneContent child)
		{
			if (children == null || child == null)
				return;
				
			if (children.Contains(child))
			{
				child.ContentInteractionEvent -= OnChildContentInteractionEvent;
				child.ContentInteractionRequest -= OnChildContentInteractionRequest;
				
				children.Remove(child);
				// Dropping the emptied list ends SetChildren's removal loop and makes Children
				// return an empty array.
				if (children.Count == 0)
					children = null;
				
				// Clears the back link only if it still points here; when the Parent setter has
				// already moved the child to a new parent, that new link is kept.
				if (child.Parent == this)
					child.Parent = null;
			}
		}
		
		public void SetChildren(params ISceneContent[] toChildren)
		{
			//remove...
			while (children != null && children.Count > 0)
			{
				// RemoveChild ignores null, so a null entry must be removed directly or this loop
				// would never end.
				if (children[0] == null)
				{
					children.RemoveAt(0);
					continue;
				}
				
				// RemoveChild always takes this entry out, because it is in the list, so the loop
				// advances.
				RemoveChild(children[0]);
			}
			
			//assign new
			if (toChildren != null)
			{
				// Passing null or no arguments only clears the children.
				for (int i=0; i < toChildren.Length; i++)
					AddChild(toChildren[i]);
			}
		}
		
		public ISceneContent FindChild(string searchPattern)
		{
			// Takes the first of FindChildren's results; in that order, matches found deeper in a
			// branch come before the node that led to them.
			ISceneContent[] childRet = FindChildren(searchPattern);
			return childRet != null && childRet.Length > 0 ? childRet[0] : null;
		}
		
		public ISceneContent[] FindChildren(string searchPattern)
		{
			List<ISceneContent> foundList = null;
			PerformFindChildren(this, searchPattern, ref foundList);
			// Null rather than an empty array when nothing matched or the pattern is null or
			// empty.
			return foundList == null ? null : foundList.ToArray();
		}
		
		/// <summary>
		/// if childrenSearchPattern begins with **, then the **/ is always stripped
		/// s1b/children/** will check all children
		/// s1b/children/** /animator will check any children with an animator
		/// s1b/children/** may not result in ** returned when pattern already consumed to that level
		/// s1b/children/*/animator should always work regardless
		/// s1b/children/marker_fixer/** will always work regardless
		/// to check the found children for child by name just do s1b/children/marker_fixer
		/// to check any child for components by name just it's do s1b/children/**/marker_fixer
		/// to check if a found child is really in the first level of a child it would have to be marker_fixer/meh
		/// </summary>
		private static void SplitSearchPattern(string searchPattern, out string immediateSearchStr, out string subsequentSearchStr)
		{
			// Splits at the first slash only: "a/b/c" gives "a" and "b/c", "a" gives "a" and
			// empty, "/a" gives empty and "a", and "a/" gives "a" and empty.
			int firstSlash = searchPattern.IndexOf('/');
			if (firstSlash != -1)
			{
				immediateSearchStr = firstSlash <= 0 ? string.Empty : searchPattern.Substring(0, firstSlash);
				subsequentSearchStr = (firstSlash + 1) >= searchPattern.Length ? string.Empty : searchPattern.Substring(firstSlash + 1);
			}
			else
			{
				immediateSearchStr = searchPattern;
				subsequentSearchStr = string.Empty;
			}
		}
		
		private static void PerformFindChildren(ISceneContent inContent, string searchPattern, ref List<ISceneContent> list, bool canSkipChildren=false)
		{
			if (string.IsNullOrEmpty(searchPattern))
				return;
				
			ISceneContent[] searchChildren = inContent.Children;
			if (searchChildren == null || searchChildren.Length == 0)
				return;
			
			//remove any required / no / last char
			string immediateSearchStr, subsequentSearchStr;
			SplitSearchPattern(searchPattern, out immediateSearchStr, out subsequentSearchStr);
			if (immediateSearchStr == null)
				return;
			
			for (int i = 0; i < searchChildren.Length; i++)
			{
				ISceneContent child = searchChildren[i];
				if (child == null)
					continue;
					
				bool findMe, checkDeeper;
				
				// Each child starts from the inherited skip state and the unsplit segments,
				// because the steps below change them per child.
				bool skipChildren = canSkipChildren;
				
				string nowSearchPattern = immediateSearchStr;
				string laterSearchPattern = subsequentSearchStr;
				
				//remove any ** beginning if they exist
				if (nowSearchPattern.StartsWith("**") && nowSearchPattern.Length == 2)
				{
					if (subsequentSearchStr.Length == 0)
						skipChildren = false;
					else
					{
						skipChildren = true;
						SplitSearchPattern(subsequentSearchStr, out nowSearchPattern, out laterSearchPattern);
					}
				}
						
				//ok so we always remove and break apart so whatever patterns are here, there the next shit to look for
				if (nowSearchPattern == "*")
					findMe = true;
						
				else if (nowSearchPattern == "**")
				{
					//no actual content left to look for beyond that, end with a return home check
					if (string.IsNullOrEmpty(laterSearchPattern))
						findMe = true;
						
					else
						findMe = false;
				}
									
				//morphgood**
				else if (nowSearchPattern.EndsWith("**") && nowSearchPattern.Substring(0, nowSearchPattern.Length-2) == child.Name)
				{
					//no actual content left to look for beyond that
					if (string.IsNullOrEmpty(laterSearchPattern))
						findMe = true;
						
					else
					{
						Debug.LogError(child.Name + " a 1");
						findMe = false;
					}
				}
				
				//morphgoo*
				else if (nowSearchPattern.EndsWith("*") && nowSearchPattern.Substring(0, nowSearchPattern.Length-1) == child.Name)
				{
					//no actual content left to look for beyond that
					if (string.IsNullOrEmpty(laterSearchPattern))
						findMe = true;
						
					else
						findMe = false;
				}
				
				//by name: morphgood
				else if (nowSearchPattern == child.Name)
					findMe = true;
						
				else
					findMe = false;
				
				// A name match is refined here. A trailing ** with nothing after it turns the
				// remainder into "**", so the match's whole subtree is returned too. A trailing *
				// as in "a*" turns the remainder into "*", so the match's immediate children are
				// returned too.
				if (findMe)
				{							
					//ok this has to really match, if so then we say it matches if everything is a match
									
					//properly set who we're checking for now
					if (nowSearchPattern.EndsWith("**"))
					{
						//this child matches, but since the pattern is /**, you need to keep checking the previous pattern
						//all children until we reach non-children or break a match
						if (string.IsNullOrEmpty(laterSearchPattern))
							laterSearchPattern = "**";
							
						else
						{
							//this child matches, but since the pattern is /thingWith/**, you need to keep checking the previous pattern
							//however you need to tell it that it only checks immediate children and not deeper
							findMe = false;
						}
					}
					else if (nowSearchPattern.EndsWith("*") && nowSearchPattern.Length > 1)
					{
						laterSearchPattern = "*" + laterSearchPattern;
					}
								
					// After a leading **, the first real match ends skipping for this branch; a
					// match whose remainder still starts with ** is searched deeper but not
					// returned itself.
					if (skipChildren)
					{
						skipChildren = false;
						
						if (laterSearchPattern.StartsWith("**"))
							findMe = false;
					}
				}				
				
				// A child that did not match while skipping is searched again with the full
				// pattern, which keeps the leading ** in force below it.
				if (skipChildren)
					laterSearchPattern = searchPattern;
									
				// The remainder decides recursion. Empty stops unless skipping is still on, and
				// "**" always recurses. Otherwise recursion needs a match or skipping, and a plain
				// name match with segments left is searched inside but not returned itself.
				if (string.IsNullOrEmpty(laterSearchPattern))
				{
					checkDeeper = skipChildren;
				}
				
				else if (laterSearchPattern == "**")
				{
					//we search deeper if our search pattern begs for it
					if (!nowSearchPattern.EndsWith("**") && !skipChildren)
						findMe = false;
						
					checkDeeper = true;
				}
				
				else if (nowSearchPattern.EndsWith("*") && nowSearchPattern.Length > 1)
				{
					//allow deeper checks for a propery broken match when there's an '*' wildcards
					//'ARObject*' should be able to check for 'ARObjectSettings'
					checkDeeper = findMe ? true : skipChildren;
				}
												
				//no we dont know what this thing could be ok
				else
				{
					checkDeeper = findMe ? true : skipChildren;
					findMe = false;
				}
									
				if (!findMe && !checkDeeper)
					continue;
		
				//ok, so we'll first recursively check deeper since if we add a tiebreaker where the parent is overridden...
				//who ever tested that branch first should have priority and win
				if (checkDeeper)
					PerformFindChildren(child, laterSearchPattern, ref list, skipChildren);
									
				if (findMe)
				{
					// Deeper matches were added first, and Contains keeps a node that several
					// branches of the pattern reach from being added twice.
					if (list == null)
						list = new List<ISceneContent>();
					
					if (!list.Contains(child))
						list.Add(child);
				}
			}
		}
		
		//helpers
		public virtual string Name {get{return name;}}
		/// <summary>
		/// Joins names from the root down: a root r with child c and grandchild g gives "r/c/g" for
		/// g.
		/// </summary>
		public virtual string FullPath
		{
			get
			{
				string curName = Name;
				
				ISceneContent curP = parent;
				while (curP != null)
				{
					curName = curP.Name+"/"+curName;
					curP = curP.Parent;
				}
				
				return curName;
			}
		}
		
		public virtual int ContentLevel{get{return contentLevel;}}
		
		public string InstanceID
		{
			get;
			protected set;
		}
		
		/// <summary>
		/// Reads through the virtual CalculateIsActive, which is false in this base class. Setting
		/// a changed value calls SetIsActive with children included, so the change spreads down the
		/// tree.
		/// </summary>
		public bool IsActive
		{
			get
			{
				return CalculateIsActive();
			}
			set
			{
				if (IsActive != value)
					SetIsActive(value, true);
			}
		}
		
		public ISceneContent Parent
		{
			get{return parent;}
			
			set
			{
				// Refuses a new parent that is this content or one of its descendants, found by
				// walking up from the new parent; the request is then dropped, with a warning only
				// in the editor.
				if (parent != value)
				{
					ISceneContent checkContent = value;
					while (checkContent != null)
					{
						if (checkContent == this)
							break;
							
						checkContent = checkContent.Parent;
					}
					
					if (checkContent != null)
					{
						if (Application.isEditor)
							Debug.LogWarning("SceneContent.parent: cannot change parent to a child content");
						return;
					}
					
					// The field is set before the list updates. The nested RemoveChild on the old
					// parent then leaves the new link alone, and the nested AddChild on the new
					// parent finds Parent already equal and returns without looping back.
					ISceneContent oldParent = parent;
					parent = value;
						
					if (oldParent != null)
						oldParent.RemoveChild(this);
					
					if (parent != null)
						parent.AddChild(this);
				}
			}
		}
		
		public ISceneContent[] Children
		{
			get
			{
				// Returns a copy, and an empty array rather than null when there are no children.
				return children == null ? new ISceneContent[0] : children.ToArray();
			}
		}
		
		/// <summary>
		/// Checks only this content's own interactions.
		/// </summary>
		public virtual bool CanHandleInteraction(string categoryName)
		{
			return PerformCanHandleInteractionCheck(categoryName, true, null);
		}
		
		/// <summary>
		/// With targetParent false, only the children picked by the pattern are checked.
		/// </summary>
		public bool CanHandleInteraction(bool targetParent, string childrenSearchPattern, string categoryName)
		{
			return PerformCanHandleInteractionCheck(categoryName, targetParent, childrenSearchPattern);
		}
		
		//if you can handle the situation return true
		protected bool PerformCanHandleInteractionCheck(string categoryName, bool checkSelf, string childrenSearchPattern)
		{
			//check if THIS can handle the thing		
			if (checkSelf)
			{
				// Each category maps to the interaction interface that PerformInteractionRequest
				// dispatches to. Web accepts either a SceneUI or a Web interaction, and an unknown
				// category never matches here.
				switch (categoryName)
				{
				case "Transform":
					if (this.GetComponentOutOfInteractions<ISceneContentInteraction_Transform>() != null)
						return true;
					break;
					
				case "Anim":
					if (this.GetComponentOutOfInteractions<ISceneContentInteraction_Anim>() != null)
						return true;
					break;
					
				case "Video":
					if (this.GetComponentOutOfInteractions<ISceneContentInteraction_Video>() != null)
						return true;
					break;
						
				case "Audio":
					if (this.GetComponentOutOfInteractions<ISceneContentInteraction_Audio>() != null)
						return true;
					break;
					
				case "Web":
					if (
						(this.GetComponentOutOfInteractions<Zenvoro.Content.ARP.ISceneContentInteraction_SceneUI>() != null) ||
						(this.GetComponentOutOfInteractions<Zenvoro.Content.ARP.ISceneContentInteraction_Web>() != null))
						return true;
					break;
					
				case "Pano":
					if (this.GetComponentOutOfInteractions<Zenvoro.Content.ARP.ISceneContentInteraction_Pano>() != null)
						return true;
					break;
				}
			}
						
			// Stops at the first child that can handle the category. Each found child is asked
			// with the single-argument check, so a SceneContent child looks at its own
			// interactions only.
			if (!string.IsNullOrEmpty(childrenSearchPattern))
			{
				ISceneContent[] foundChildren = FindChildren(childrenSearchPattern);
				if (foundChildren != null)
				{
					for (int i = 0; i < foundChildren.Length; i++)
					{
						if (foundChildren[i].CanHandleInteraction(categoryName))
							return true;
					}
				}
			}
				
			return false;
		}
		
		/// <summary>
		/// Acts on this content alone, since FindChildren finds nothing for a null pattern.
		/// </summary>
		public bool InteractionRequest(string categoryName, string methodName, params object[] parameters)
		{
			return InteractionRequest(true, null, categoryName, methodName, parameters);
		}
		
		//if you succesfully act and give a shit
		public bool InteractionRequest(bool targetParent, string childrenSearchPattern, string categoryName, string methodName, params object[] parameters)
		{
			// Unlike the can-handle check, this does not stop at the first success. This content
			// and every found child each get the request, and the result is true if any of them
			// acted.
			bool anyMatches = targetParent ? PerformInteractionRequest(categoryName, methodName, parameters) : false;
						
			ISceneContent[] foundChildren = FindChildren(childrenSearchPattern);
			if (foundChildren != null)
			{
				for (int i = 0; i < foundChildren.Length; i++)
				{
					// Each child acts on itself only, not on its own descendants.
					if (foundChildren[i].InteractionRequest(categoryName, methodName, parameters))
						anyMatches = true;
				}
			}
			
			return anyMatches;
		}
		
		//returns true if successful
		protected bool PerformInteractionRequest(string categoryName, string methodName, params object[] parameters)
		{
			//the calling methods will determine to targetThis, children or both
			if (categoryName == "Transform")
			{
				ISceneContentInteraction_Transform transInteraction = this.GetComponentOutOfInteractions<ISceneContentInteraction_Transform>();
				if (transInteraction != null)
				{
					// SetParent takes a Transform or null as the first parameter; null unparents,
					// and any other type fails the request.
					if (methodName == "SetParent")
					{
						if (parameters != null && parameters.Length > 0)
						{
							Transform parentTrans;
							if (parameters[0] == null)
								parentTrans = null;
								
							else
							{
								parentTrans = parameters[0] as Transform;
								if (parentTrans == null)
									return false;
							}
							
							transInteraction.SetParent(parentTrans);
							return true;
						}
						return false;
					}
					
					if (methodName == "SetActive")
					{
						if (parameters != null && parameters.Length > 0)
						{
							bool? onOff = null;
							string findName = null;
							
							// One parameter is the on/off value for the whole object. With two or
							// more, the first is the child path and the second is the on/off
							// value, so ("Lid", false) deactivates the child found at path Lid.
							int onOffIndex = parameters.Length == 1 ? 0 : 1;
							
							if (parameters[onOffIndex] == null)
							{
							}
							else if (parameters[onOffIndex] is bool)
								onOff = ((bool)parameters[onOffIndex]);
								
							else
							{
								// Non-bool values are parsed from their string form; a null or
								// unparsable value fails the request.
								bool impOnOff;
								if (StringConverter.TryImportBool(parameters[onOffIndex].ToString(), out impOnOff))
									onOff = impOnOff;
							}
							
							if (onOff == null)
								return false;
							
							if (parameters.Length > 1)
							{
								//set only works with booleans
								findName = parameters[0] != null ? parameters[0].ToString() : null;
								
								//well no findName at all?!
								if (findName == null)
									return false;
							}
							
							//for both optional and non optional!
							if (parameters.Length == 1)
								transInteraction.SetActive((bool)onOff);
							else
								transInteraction.SetActive(findName, (bool)onOff);
							return true;
						}
						return false;
					}
				}
			}
			
			else if (categoryName == "Anim")
			{
				ISceneContentInteraction_Anim animInteraction = this.GetComponentOutOfInteractions<ISceneContentInteraction_Anim>();
				if (animInteraction != null)
				{
					if (methodName == "Play")
					{
						// The first parameter is the animation name. An optional second, read as a
						// bool with false as fallback, chooses PlayNow over completing the others
						// first.
						bool playNow = parameters.Length > 1 && parameters[1] != null ? StringConverter.GetBool(parameters[1].ToString(), false) : false;
						
						animInteraction.PlayAnim(parameters[0].ToString(), playNow);
						return true;
					}
				}
			}
			
			else if (categoryName == "Video")
			{
				ISceneContentInteraction_Video videoInteraction = this.GetComponentOutOfInteractions<ISceneContentInteraction_Video>();
				if (videoInteraction != null)
				{
					if (methodName == "Play")
					{
						bool startNow;
						// Play with no usable argument passes false to PlayVideo, while Resume
						// passes true.
						if (parameters == null || parameters.Length == 0 || parameters[0] == null)
							startNow = false;
							
						else if (parameters[0] is bool)
							startNow = (bool)parameters[0];
							
						else
							startNow = StringConverter.GetBool(parameters[0].ToString(), false);
						
						videoInteraction.PlayVideo(startNow);
						
						return true;
					}
					
					else if (methodName == "Resume")
					{
						videoInteraction.PlayVideo(true);
						
						return true;
					}
					
					else if (methodName == "Pause")
					{
						videoInteraction.PauseVideo();
						
						return true;
					}
					
					else if (methodName == "Stop")
					{
						videoInteraction.StopVideo();
						
						return true;
					}
				}
			}
				
			else if (categoryName == "Audio")
			{
				//just because we have a audio-whatever doesn't mean it'll play without the bhvr component
				ISceneContentInteraction_Audio audioInteraction = this.GetComponentOutOfInteractions<ISceneContentInteraction_Audio>();
				if (audioInteraction != null)
				{
					if (methodName == "Play")
					{
						audioInteraction.PlaySound();
						
						return true;
					}
					
					else if (methodName == "Pause")
					{
						audioInteraction.PauseSound();
						
						return true;
					}
					
					else if (methodName == "Stop")
					{
						audioInteraction.StopSound();
						
						return true;
					}
				}
			}
				
			//either calls that we should definetly go to the game?
			else if (categoryName == "Web")
			{
				Zenvoro.Content.ARP.ISceneContentInteraction_Web webInteraction = this.GetComponentOutOfInteractions<Zenvoro.Content.ARP.ISceneContentInteraction_Web>();
				if (webInteraction != null)
				{
					if (methodName == "OpenWebPage")
					{
						// Without parameters the interaction's DefaultUrl is opened; a non-string
						// first parameter gives a null url.
						string url = parameters == null || parameters.Length == 0 ? webInteraction.DefaultUrl : parameters[0] as string;
						webInteraction.OpenURLExternally(url);
						return true;
					}
				}
			}
			
			else if (categoryName == "Pano")
			{
				Zenvoro.Content.ARP.ISceneContentInteraction_Pano panoInteraction = this.GetComponentOutOfInteractions<Zenvoro.Content.ARP.ISceneContentInteraction_Pano>();
				if (panoInteraction != null)
				{
					if (methodName == "Show")
					{
						panoInteraction.ShowPano();
						return true;
					}
					
					else if (methodName == "Hide")
					{
						panoInteraction.HidePano();
						return true;
					}
					
					else if (methodName == "SetGyroMode")
					{
						panoInteraction.SetGyroMode();
						return true;
					}
					
					else if (methodName == "SetDragMode")
					{
						panoInteraction.SetDragMode();
						return true;
					}
					
					else if (methodName == "SetVRModeState")
					{
						bool? vrModeState = null;
						bool impVRModeState;
						// Succeeds only when the first parameter parses as a bool.
						if (parameters != null && parameters.Length > 0 && StringConverter.TryImportBool(parameters[0].ToString(), out impVRModeState))
							vrModeState = impVRModeState;
							
						if (vrModeState != null)
							panoInteraction.SetVRModeState((bool)vrModeState);
						return vrModeState != null;
					}
				}
			}

			// Unknown categories, unknown method names and content lacking the needed interaction
			// all end here.
			return false;
		}
		
		//opens us up for interactions from lists
		public static bool PerformContentInteractionRequests(IEnumerable<ISceneContent> onCollection, string withParentName, bool canTargetParent, string withChildSearchPattern, string categoryName, string methodName, params object[] parameters)
		{
			// Filters the collection by exact name, where a null or empty name matches every
			// content. Each match gets the request, and the result is true if any acted.
			if (onCollection == null)
				return false;
			
			//broadcast, always return true if something happens
			bool anyMatches = false;
			foreach (ISceneContent content in onCollection)
			{
				bool interactsWithMe;
				
				if (content == null)
					interactsWithMe = false;
					
				else if (string.IsNullOrEmpty(withParentName))
					interactsWithMe = true;
					
				else if (content.Name == withParentName)
					interactsWithMe = true;
					
				else
					interactsWithMe = false;
					
				if (!interactsWithMe)
					continue;
									
				if (content.InteractionRequest(canTargetParent, withChildSearchPattern, categoryName, methodName, parameters))
					anyMatches = true;
			}
					
			return anyMatches;
		}
		
		public virtual IContentUnloadOp GetUnloadOp()
		{
			// The op wraps UnloadSceneContentEnumerator, so unloading happens as the op is
			// stepped.
			return new Zenvoro.Content.ARP.BasicContentUnloadOp(this, UnloadSceneContentEnumerator());
		}
			
		protected virtual bool CalculateIsActive() {return false;}
		protected virtual void PerformSetActive(bool toState) {}
		/// <summary>
		/// Applies the state to this content first. If asked, it then goes through each child's
		/// IsActive setter, which acts only on a change and itself includes that child's children.
		/// </summary>
		public void SetIsActive(bool toState, bool includeChildren)
		{
			PerformSetActive(toState);
			
			if (includeChildren && children != null)
			{
				for (int i=0; i < children.Count; i++)
				{
					if (children[i] != null)
						children[i].IsActive = toState;
				}
			}
		}
		
		/// <summary>
		/// Unload order: each interaction from the front of the list, stepping its op to completion
		/// and yielding false whenever it advances; then each child's unload op; then detaching all
		/// children; then UnloadLogic.
		/// </summary>
		private IEnumerator UnloadSceneContentEnumerator()
		{
			if (interactions != null)
			{
				//interactions removed here, dunno about risk of children?
				
				while (interactions.Count > 0)
				{
					ISceneContentInteraction curI = interactions[0];
					if (curI == null)
					{
						interactions.RemoveAt(0);
						continue;
					}
					
					// A null op means there is nothing to wait for; the interaction classes shown
					// do their cleanup inside GetUnloadOp and return null.
					ISimpleOp unloadOp = curI.GetUnloadOp();
					if (unloadOp != null)
					{
						while (!unloadOp.IsDone)
						{
							if (unloadOp.MoveNext())
								yield return false;
						}
						
						// A failed unload is only logged, and the interaction is still unhooked
						// and removed.
						if (!string.IsNullOrEmpty(unloadOp.Error))
						{
							Debug.LogWarning("Failed to unload '"+name+"'s  interaction of "+curI.GetType().ToString()+".\nError: "+unloadOp.Error);
						}
					}
					
					// Unhooks the handlers attached in AddSceneContentInteraction.
					if (curI is ISceneContentInteraction_EventBroadcaster)
						((ISceneContentInteraction_EventBroadcaster)curI).InteractionEvent -= OnContentInteraction;
						
					if (curI is ISceneContentInteraction_RequestBroadcaster)
						((ISceneContentInteraction_RequestBroadcaster)curI).InteractionRequest -= OnContentInteractionRequest;
					
					// The interaction is removed from the front only after its op finishes, so it
					// stays in the list while it unloads.
					interactions.RemoveAt(0);
				}
				
				interactions = null;
			}
												
			if (children != null && children.Count > 0)
			{
				for (int i=0; i<children.Count; i++)
				{
					ISceneContent cur = children[i];
					if (cur == null)
						continue;
						
					IContentUnloadOp unloadOp = cur.GetUnloadOp();
					while (unloadOp != null && !unloadOp.IsDone)
					{
						if (unloadOp.MoveNext())
							yield return false;
						
						if (unloadOp.Exception != null)
						{
							Debug.LogWarning("Failed to unload child content '"+cur.Name+"'.\nError: "+unloadOp.Error);
						}
					}
				}
				
				// Detaches every child after all have unloaded, which unhooks their events and
				// clears their Parent.
				SetChildren(null);
			}
			
			// Subclasses add their own unload steps through UnloadLogic; null means there are
			// none.
			IEnumerator finalUnload = UnloadLogic();
			if (finalUnload != null)
			{
				while (finalUnload.MoveNext())
					yield return false;
			}
		}
		
		protected virtual IEnumerator UnloadLogic(){return null;}
				
		//presume the handler unsubs things
		protected virtual void OnContentInteraction(ISceneContentInteraction interaction, string category, string eventName, params object[] parameters)
		{
			// Re-raised with this content as the source, so listeners up the tree learn which
			// content owns the interaction.
			RaiseContentInteractionEvent(this, category, eventName, parameters);
		}
			
		protected virtual void OnContentInteractionRequest(ISceneContentInteraction fromInteraction, string forContentName, string category, string methodName, object[] parameters)
		{
			RaiseContentInteractionRequest(this, forContentName, category, methodName, parameters);
		}
		
		private void OnChildContentInteractionEvent(ISceneContent content, string category, string eventName, object[] parameters)
		{
			// A child's event keeps the child as its source, so events from deep descendants reach
			// the root still naming the content that raised them.
			RaiseContentInteractionEvent(content, category, eventName, parameters);
		}
		
		private void OnChildContentInteractionRequest(ISceneContent fromContent, string forContentName, string category, string methodName, object[] parameters)
		{
			RaiseContentInteractionRequest(fromContent, forContentName, category, methodName, parameters);
		}
		
		protected void RaiseContentInteractionEvent(ISceneContent content, string category, string eventName, params object[] parameters)
		{
			ContentInteractionEvent(content, category, eventName, parameters);
		}
		
		protected void RaiseContentInteractionRequest(ISceneContent fromContent, string forContentName, string category, string methodName, params object[] parameters)
		{
			ContentInteractionRequest(fromContent, forContentName, category, methodName, parameters);
		}
		
		/// <summary>
		/// Returns the first interaction of type T in add order, or the default when there is none;
		/// every category lookup goes through this.
		/// </summary>
		private T GetComponentOutOfInteractions<T>()
		{
			if (interactions != null)
			{
				for (int i = 0; i < interactions.Count; i++)
				{
					if (interactions[i] is T)
						return (T)interactions[i];
				}
			}
			
			return default(T);
		}
	}
}
