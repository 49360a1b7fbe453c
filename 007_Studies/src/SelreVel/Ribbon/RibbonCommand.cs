using System;
using System.Windows.Input;

namespace SelreVel.Ribbon
{
	/// <summary>
	/// A command of the chart's ribbon and menus: its ID, the type it creates (a study, a chart tool)
	/// and the texts its button, menu entry and tool tip show.
	/// </summary>
	public class RibbonCommand : ICommand
	{
		private readonly string name;
		private readonly Type ownerType;
		private readonly string id;

		/// <summary>
		/// Leaves Name, OwnerType and ID null.
		/// </summary>
		public RibbonCommand() { }

		/// <summary>
		/// ID defaults to the name.
		/// </summary>
		public RibbonCommand(string name, Type ownerType) : this(name, ownerType, name) { }

		public RibbonCommand(string name, Type ownerType, string id)
		{
			this.name = name;
			this.ownerType = ownerType;
			this.id = id;
		}

		public string Name { get { return name; } }
		public Type OwnerType { get { return ownerType; } }
		public string ID { get { return id; } }

		public string LabelTitle { get; set; }
		public string LabelDescription { get; set; }
		public string ToolTipTitle { get; set; }
		public string ToolTipDescription { get; set; }
		public string ToolTipFooterTitle { get; set; }
		public string ToolTipFooterDescription { get; set; }
		public string HelpContext { get; set; }
		public string MenuLabel { get; set; }

		/// <summary>
		/// Never raised here; CanExecute is always true.
		/// </summary>
		public event EventHandler CanExecuteChanged;

		/// <summary>Raised when the command is run, with its parameter as sender.</summary>
		public event EventHandler Executed;

		public bool CanExecute(object parameter)
		{
			return true;
		}

		/// <summary>
		/// The handler is copied first so an unsubscribe in between cannot null it. The sender is
		/// the command parameter, not the command.
		/// </summary>
		public void Execute(object parameter)
		{
			EventHandler handler = Executed;
			if (handler != null)
			{
				handler(parameter, EventArgs.Empty);
			}
		}
	}
}
