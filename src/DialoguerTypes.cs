/// <summary>
/// Declares a parameterless callback delegate and enums for dialogues, text-phase kinds and phase
/// states.
/// </summary>
public delegate void DialoguerCallback();

public enum DialoguerDialogues {
	Introduction,
	First_Mission,
	Second_Mission,
	Final_Mission
};

public enum DialoguerTextPhaseType {
	Text,
	BranchedText
};

public enum PhaseState {
	Inactive,
	Start,
	Action,
	Complete
};
