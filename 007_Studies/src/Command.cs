/*
 * An attribute that carries an ICommand, supplied through the constructor or the property; the
 * parameterless constructor leaves it null.
 */
namespace SelreVel.Studies
{
	using System;
	using System.Windows.Input;

	public class CommandAttribute : Attribute
	{
		private ICommand _command;

		public CommandAttribute() { }

		public CommandAttribute(ICommand command)
		{
			_command = command;
		}

		public ICommand Command
		{
			get
			{
				return _command;
			}
			set
			{
				_command = value;
			}
		}
	}
}
