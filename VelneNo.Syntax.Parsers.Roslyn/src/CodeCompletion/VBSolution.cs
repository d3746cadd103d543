/*
 * Gives the Roslyn-backed solution a Visual Basic default project and runtime reference, shared
 * through one static instance.
 */
using System;
using System.Linq;
using VelneNo.Syntax;
using VelneNo.Common;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.Text;
using Microsoft.CodeAnalysis.VisualBasic;

namespace VelneNo.Syntax.Parsers.Roslyn.CodeCompletion
{
	public class VbSolution : RoslynSolution
	{
		public override Project CreateDefaultProject()
		{
			Solution solution = this.Workspace.CurrentSolution;
			// AddProject returns a new immutable solution; only this local copy gains the project.
			solution = solution.AddProject(
				ProjectId.CreateNewId(),
				"MyProject",
				"MyProject",
				"Visual Basic");
			// Single throws unless the current solution started with no projects.
			return solution.Projects.Single();
		}
		public override void RegisterDefaultAssemblies()
		{
			base.RegisterDefaultAssemblies();
			// Modules, CStr and the like bind to the VB runtime.
			RegisterAssembly("Microsoft.VisualBasic");
		}
		/// <summary>
		/// Created once at type initialization.
		/// </summary>
		static VbSolution defaultSolution = new VbSolution();
		public static VbSolution DefaultSolution
		{
			get
			{
				return defaultSolution;
			}
		}
	}
}
