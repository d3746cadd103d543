/*
 * Provides a shared C# solution whose default project comes from adding one C# project to a
 * snapshot of the workspace's current solution.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Microsoft.CodeAnalysis;

namespace VelneNo.Syntax.Parsers.Roslyn.CodeCompletion
{
    public class CsSolution : RoslynSolution
    {
        #region Private members
        private static CsSolution defaultSolution = new CsSolution();

        #endregion

        #region Public properties

        public static CsSolution DefaultSolution
        {
            get { return CsSolution.defaultSolution; }
        }

        #endregion

        #region Public methods

        public override Project CreateDefaultProject()
        {
            Solution solution = this.workspace.CurrentSolution;
            // Roslyn solutions are immutable, so AddProject returns a new snapshot and the
            // workspace's own current solution is left unchanged.
            solution = solution.AddProject(ProjectId.CreateNewId(), "MyProject", "MyProject", LanguageNames.CSharp);

            // Single throws unless the snapshot held no project before the one just added.
            return solution.Projects.Single();
        }

        #endregion
    }
}
