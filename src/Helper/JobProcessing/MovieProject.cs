// A movie project written for the external editing application: the path of its project file.
namespace Ellemex.Recode.Helper.JobProcessing
{
    public class MovieProject
    {
        public MovieProject(string projectPath)
        {
            ProjectPath = projectPath;
        }

        public string ProjectPath { get; private set; }
    }
}
