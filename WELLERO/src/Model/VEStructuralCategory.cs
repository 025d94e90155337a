using System.Windows;

namespace WELLERO.Model
{
	/// <summary>
	/// A hierarchical list of categories that elements of a project can be grouped by.
	/// </summary>
	public enum VEStructuralCategory
	{
        /// <summary>
        /// A group containing the top level device drivers and RF units.
        /// </summary>
		Hardware,
        /// <summary>
        /// A group containing the device drivers for zwave over ir drivers.
        /// </summary>
        ZwirModules,
        /// <summary>
        /// A group containing the drivers for enocean RF drivers.
        /// </summary>
        EnOceanModules,
        /// <summary>
        /// A group containing as sub-groups the different kinds of sensors added to a project.
        /// </summary>
		Sensors,
        /// <summary>
        /// A group containing as sub-groups sensor and actor kinds (they are initially both sensors and actors) added to a project .
        /// </summary>
		SensorsAndActors,
        /// <summary>
        ///  A group containing as sub-groups the different kinds of actors added to a project.
        /// </summary>
        Actors,
        /// <summary>
        /// A group containing as sub-groups the different kinds of lighting and blinds added to a project.
        /// </summary>
		LightingAndBlinds,
        /// <summary>
        /// A group containing as sub-groups the different kinds of alarms added to a project.
        /// </summary>
		Alarms,
        /// <summary>
        /// A group containing as sub-groups the different kinds of temperature elements added to a project.
        /// </summary>
		Temperature, //has subgroups
        /// <summary>
        /// A group containing as sub-groups the different kinds of ventilation elements added to a project.
        /// </summary>
		Ventilation, //has subgroups
        /// <summary>
        /// A group containing as sub-groups the different kinds of presence elements added to a project.
        /// </summary>
		Presence,
        /// <summary>
        /// A group containing as sub-groups the different kinds of timers added to a project.
        /// </summary>
		Timers,
        /// <summary>
        /// A group containing as sub-groups the different kinds of logic elements added to a project.
        /// </summary>
		Logic, //has subgroups
        /// <summary>
        /// A group containing as sub-groups the different kinds of displays added to a project.
        /// </summary>
		Displays,
        /// <summary>
        /// A group containing as sub-groups the different kinds of touch panels added to a project.
        /// </summary>
		TouchPanels,
		/// <summary>
		/// Shapes is the only member here without its own summary. Members carry no explicit
		/// values, so each one's number is its position in the list: inserting or reordering
		/// members changes the numbers of every later member, which breaks any code or stored data
		/// that compares or persists categories as integers. Add new categories only at the end, as
		/// Lan and Modbus were. MainDriver is marked deprecated but must stay in place for the same
		/// reason, since removing it would shift every value after it by one.
		/// </summary>
		Shapes,
        /// <summary>
        /// Deprecated.
        /// </summary>
		MainDriver,
        /// <summary>
        /// A group containing as sub-groups the different kinds of message sending elements added to a project.
        /// </summary>
		Messaging,
        /// <summary>
        /// A group containing as sub-groups the different kinds of system elements added to a project.
        /// </summary>
		System,
        /// <summary>
        /// A group containing other elements not listed in the aboove categories.
        /// </summary>
		Others,
        /// <summary>
        /// A group containing as sub-groups the different kinds of LAN elements added to a project.
        /// </summary>
		Lan,
        /// <summary>
        /// A group containing as sub-groups the different kinds of modbus elements added to a project.
        /// </summary>
		Modbus,
		All,
		ArithmeticOperations,
		Beeper,
		ChangingTable,
		FrontEnd,
		Function,
		LogicAndComparisonExpressions,
		Procon,
		Protocols,
		RemoteControl,
		Special,
		TOH,
		Triggers,
		WSN

	}
}
