// Stand-in for Rewired's ControllerType and ControllerStatusChangedEventArgs: not Rewired's code.
namespace Rewired {
	public enum ControllerType { Keyboard, Mouse, Joystick, Custom }

	public class ControllerStatusChangedEventArgs {
		public string name { get; }
		public int controllerId { get; }
		public ControllerType controllerType { get; }

		public ControllerStatusChangedEventArgs(string name, int controllerId, ControllerType controllerType) {
			this.name = name;
			this.controllerId = controllerId;
			this.controllerType = controllerType;
		}
	}
}
