using System.Linq;
using Ellemex.Recode.Helper.JobProcessing;
using Ellemex.Recode.JobManager;
using Xunit;

namespace Ellemex.Recode.Tests
{
    // RecodeJobStack cannot run under Mono: its constructor, every job view model (through
    // ViewModelBase.JobStack) and RunnableJobContainer's state updates (IRunnableJobContainerHelper.UpdateDescription)
    // call StringLoader, which needs PresentationFramework. What the stack keeps in RecodeJobManager is tested here.
    [Collection("User settings")]
    public class JobStackTests : UserSettingsTestBase
    {
        [Fact]
        public void ShutdownChoiceIsKeptWithTheQueueUntilItIsCleared()
        {
            // ShutDownEnabled / ShutDownIndex store the choice in JobManager.ShutDown; Save writes it with the jobs.
            var manager = new RecodeJobManager { ShutDown = (int)RecodeShutDown.Hibernate };
            manager.SaveJobs(Enumerable.Empty<RecodeSingleJobContainer>());

            var next = new RecodeJobManager();
            Assert.Empty(next.LoadJobs());
            Assert.Equal(RecodeShutDown.Hibernate, (RecodeShutDown)next.ShutDown);

            // PerformPostJobsAction clears the choice and saves before it shuts down.
            next.ShutDown = (int)RecodeShutDown.NoAction;
            next.SaveJobs(Enumerable.Empty<RecodeSingleJobContainer>());

            var afterwards = new RecodeJobManager();
            afterwards.LoadJobs();
            Assert.Equal(RecodeShutDown.NoAction, (RecodeShutDown)afterwards.ShutDown);
        }
    }
}
