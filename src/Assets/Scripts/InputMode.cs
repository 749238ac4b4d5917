// Driving controls, in the order of BusGameManager.PlayerInput and the options toggles.
public enum InputMode {
	eAxis,		// AxisPlayerInput: steering and accelerator sliders
	eTilt,		// TiltPlayerInput: tilt steering, accelerator and brake pedals
	eButtons	// ButtonPlayerInput: left/right, accelerator and brake buttons
}
