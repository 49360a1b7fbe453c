/*
 * Ties a Study to a ribbon command so the command carries the study it acts on, which can be
 * replaced later.
 */
using SelreVel.Logging;
using SelreVel.Ribbon;

namespace SelreVel.Studies
{
	public class StudyCommand : RibbonCommand
	{
		private Study _study;

		public StudyCommand(Study study)
		{
			_study = study;
		}

		public StudyCommand(Study study, string name, System.Type ownerType) : base(name, ownerType)
		{
			_study = study;
		}

		public Study Study
		{
			get { return _study;}
			set { _study = value; }
		}
	}
}
