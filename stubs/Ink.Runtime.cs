// Replacement for ink's C# runtime, which is not served here: only the members
// that the game calls, each handing the work to inkjs (npm), run by Jint.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Jint;
using Jint.Native;

namespace Ink.Runtime {
	public class Story {
		public delegate void VariableObserver (string variableName, object newValue);

		static Engine engine;

		// One engine holds inkjs for every story.
		internal static Engine Engine {
			get {
				if (engine == null) {
					engine = new Engine ();
					using (StreamReader reader = new StreamReader (typeof (Story).Assembly.GetManifestResourceStream ("ink.js"))) {
						engine.Execute (reader.ReadToEnd ());
					}
				}
				return engine;
			}
		}

		internal static JsValue Construct (string className, params JsValue[] args) {
			return Engine.Construct (Engine.GetValue ("inkjs").Get (className), args);
		}

		internal static JsValue Call (JsValue target, string method, params object[] args) {
			return Engine.Invoke (target.Get (method), target, args.Select (ToJs).ToArray ());
		}

		// ink integers come back as int, lists as an InkList on the same inkjs list.
		internal static object FromJs (JsValue value) {
			if (value.IsNumber ()) {
				double number = value.AsNumber ();
				// A whole number comes back as int here even when it is held in a float variable,
				// such as 2.0, unlike ink's C# runtime, which returns a float variable as a float.
				return number == Math.Floor (number) ? (object)(int)number : (float)number;
			}
			if (value.IsObject ()) {
				return new InkList (value);
			}
			return value.ToObject ();
		}

		// A bool goes into the story as 1 or 0, as the game's observers read it.
		static object ToJs (object value) {
			if (value is bool) {
				return (bool)value ? 1 : 0;
			}
			if (value is InkList) {
				return ((InkList)value).js;
			}
			return value;
		}

		readonly JsValue js;

		public Story (string json) {
			js = Construct ("Story", json);
			variablesState = new VariablesState (js);
		}

		public VariablesState variablesState { get; }

		public StoryState state {
			get { return new StoryState (js.Get ("state")); }
		}

		public bool canContinue {
			get { return js.Get ("canContinue").AsBoolean (); }
		}

		public string Continue () {
			return Call (js, "Continue").AsString ();
		}

		public List<string> currentTags {
			get { return js.Get ("currentTags").AsArray ().Select (tag => tag.AsString ()).ToList (); }
		}

		public List<Choice> currentChoices {
			get { return js.Get ("currentChoices").AsArray ().Select (choice => new Choice (choice)).ToList (); }
		}

		public void ChooseChoiceIndex (int choiceIdx) {
			Call (js, "ChooseChoiceIndex", choiceIdx);
		}

		public void ChoosePathString (string path) {
			Call (js, "ChoosePathString", path);
		}

		public object EvaluateFunction (string functionName, params object[] arguments) {
			return FromJs (Call (js, "EvaluateFunction", functionName, new JsArray (Engine, arguments.Select (arg => JsValue.FromObject (Engine, ToJs (arg))).ToArray ())));
		}

		public void ObserveVariable (string variableName, VariableObserver observer) {
			Call (js, "ObserveVariable", variableName, new Action<string, JsValue> ((name, value) => observer (name, FromJs (value))));
		}
	}

	public class VariablesState {
		readonly JsValue story;

		internal VariablesState (JsValue story) {
			this.story = story;
		}

		public object this [string variableName] {
			get { return Story.FromJs (Story.Call (story.Get ("variablesState"), "$", variableName)); }
			set { Story.Call (story.Get ("variablesState"), "$", variableName, value); }
		}
	}

	public class StoryState {
		readonly JsValue js;

		internal StoryState (JsValue js) {
			this.js = js;
		}

		public string ToJson () {
			return Story.Call (js, "ToJson").AsString ();
		}

		public void LoadJson (string json) {
			Story.Call (js, "LoadJson", json);
		}

		public int VisitCountAtPathString (string pathString) {
			return (int)Story.FromJs (Story.Call (js, "VisitCountAtPathString", pathString));
		}
	}

	public class Choice {
		internal Choice (JsValue js) {
			text = js.Get ("text").AsString ();
			sourcePath = js.Get ("sourcePath").AsString ();
		}

		public string text { get; }

		public string sourcePath { get; }
	}

	public class InkList {
		internal readonly JsValue js;

		public InkList () : this (Story.Construct ("InkList")) {
		}

		internal InkList (JsValue js) {
			this.js = js;
		}

		public bool ContainsItemNamed (string itemName) {
			return Story.Call (js, "ContainsItemNamed", itemName).AsBoolean ();
		}

		// As in ink's C# runtime, an item the list holds already is set again, not refused.
		public void AddItem (string itemName) {
			if (!ContainsItemNamed (itemName)) {
				Story.Call (js, "AddItem", itemName);
			}
		}

		public override string ToString () {
			return Story.Call (js, "toString").AsString ();
		}
	}
}
