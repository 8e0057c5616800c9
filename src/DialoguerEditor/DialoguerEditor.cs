/*
 * Declares the enumerations the dialogue editor namespace uses: phase kinds, wait units,
 * comparison and assignment operators for variables, variable scopes and variable value types,
 * with no logic of their own.
 */
using UnityEngine;
using System;

// Dialoguer Namespace
namespace DialoguerEditor {
	// Enumerators
	public enum DialogueEditorPhaseTypes {
		/// <summary>
		/// Members take implicit values from zero in declaration order, so reordering them changes
		/// every stored number.
		/// </summary>
		TextPhase,
		BranchedTextPhase,
		WaitPhase,
		SetVariablePhase,
		ConditionalPhase,
		SendMessagePhase,
		EndPhase,
		EmptyPhase
	};
	
	public enum DialogueEditorWaitTypes {
		Seconds,
		Frames,
		Continue
	};
	
	public enum VariableEditorGetEquation {
		Equals,
		NotEquals,
		GreaterThan,
		LessThan,
		EqualOrGreaterThan,
		EqualOrLessThan
	};
	
	public enum VariableEditorScopes {
		Global,
		Local
	};
	
	public enum VariableEditorSetEquation {
		Equals,
		Add,
		Subtract,
		Multiply,
		Divide,
		Toggle
	};
	
	public enum VariableEditorTypes {
		Boolean,
		Float,
		String
	};
}
