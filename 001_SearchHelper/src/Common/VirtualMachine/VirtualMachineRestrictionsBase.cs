using System.Collections.Generic;

namespace Common.VirtualMachine
{
	/// <summary>
	/// What the cleaner must leave alone on the machine it runs on.
	/// </summary>
	public class VirtualMachineRestrictionsBase
	{
		private static readonly VirtualMachineRestrictionsBase _current = new VirtualMachineRestrictionsBase();
		private readonly List<string> _autorunManagerForbiddenApplications = new List<string>();

		public static VirtualMachineRestrictionsBase Current
		{
			get { return _current; }
		}

		/// <summary>
		/// Names of startup items that must stay enabled.
		/// </summary>
		public List<string> AutorunManagerForbiddenApplications
		{
			get { return _autorunManagerForbiddenApplications; }
		}
	}
}
