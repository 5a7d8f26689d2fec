/*
 * Drives the JobVMBase runner through ScriptedJobVM, whose task list comes from a function each
 * test supplies. The tests check the order tasks run in, State notifications, summed progress,
 * failure from a task or from the list itself, pause, resume and stop, restoring cached settings,
 * and the commands a queued job offers. Results are awaited by polling State or Progress for up to
 * Timeout rather than assuming Start has finished. The small RecodeTask subclasses at the end
 * stand for tasks that finish inside Start, throw, or run on their own thread until stopped.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Ellemex.Recode.CommonContracts;
using Ellemex.Recode.Helper.JobProcessing;
using Ellemex.Recode.JobManager;
using Ellemex.Recode.ViewModels;
using Xunit;

namespace Ellemex.Recode.Tests
{
    // The job runner (JobVMBase) under every job view model. The program's job view models all
    // derive from MediaContentJobVM, whose constructor needs the job stack (not constructible under Mono),
    // so the runner is driven here by a job whose task list is given by the test.
    public class JobRunnerTests : TempFolderTestBase
    {
        /// <summary>
        /// Upper bound for every wait in these tests, and also for GatedTask's own wait, so its
        /// thread ends even when Stop never comes.
        /// </summary>
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(5);

        [Fact]
        public void JobRunsItsTasksOneAfterTheOtherToCompleted()
        {
            string target = Path.Combine(Folder, "Movie");
            Directory.CreateDirectory(target);
            // Movie already exists, so the first CreateFolderTask has to settle on another name,
            // which the test expects to be Movie(1).
            var job = new ScriptedJobVM(new RecodeJob { TargetPath = target }, RipToFolderTasks);
            var states = new List<RecodeJobState>();
            // The list is locked because the handler may be raised on the runner's thread while
            // the test thread counts and reads it.
            job.PropertyChanged += (s, e) => { if (e.PropertyName == "State") lock (states) states.Add(job.State); };

            job.Start();

            // Exactly two State notifications are expected: Running, then Completed.
            Assert.True(SpinWait.SpinUntil(() => { lock (states) return states.Count == 2; }, Timeout));
            Assert.Equal(new[] { RecodeJobState.Running, RecodeJobState.Completed }, states.ToArray());
            // After a successful run, ErrorMessage is the empty string, not null.
            Assert.Equal(1.0, job.Progress);
            Assert.Equal(string.Empty, job.ErrorMessage);
            Assert.True(Directory.Exists(Path.Combine(Folder, "Movie(1)", "VIDEO_TS")));
        }

        // As RipDvdJobVM.GenerateTasksList does: the list is made while the job runs, so a task sees what the
        // tasks before it did (the folder really created).
        private static IEnumerable<RecodeTask> RipToFolderTasks(ScriptedJobVM job)
        {
            var createFolder = new CreateFolderTask(job.Job.TargetPath);
            yield return createFolder;
            // This line runs only when the runner asks for the next task, after createFolder has
            // run, so FolderName holds the folder it really made and VIDEO_TS is created inside
            // it.
            job.Job.TargetPath = createFolder.FolderName;
            yield return new StepTask(0.5);
            yield return new CreateFolderTask(Path.Combine(job.Job.TargetPath, "VIDEO_TS"));
        }

        [Fact]
        public void FailedTaskFailsTheJobSkipsTheRestAndRestartRunsItAgain()
        {
            // A plain file stands where the target's parent folder should be, so creating the
            // folder under it fails.
            string blocker = Path.Combine(Folder, "file");
            File.WriteAllText(blocker, string.Empty);
            var later = new List<StepTask>();
            var job = new ScriptedJobVM(new RecodeJob { TargetPath = Path.Combine(blocker, "Movie") }, j => FolderThenStep(j, later));

            job.Start();

            Assert.True(WaitFor(job, RecodeJobState.Failed));
            Assert.NotEmpty(job.ErrorMessage);
            // The step was never even created, because the runner stopped pulling from the task
            // list after the failed task.
            Assert.Empty(later);

            File.Delete(blocker);
            // With the blocker gone, Start on the failed job builds the task list again from the
            // beginning; later then holds exactly one step, and that step ran.
            job.Start();

            Assert.True(WaitFor(job, RecodeJobState.Completed));
            Assert.Equal(string.Empty, job.ErrorMessage);
            Assert.True(Assert.Single(later).Started);
        }

        private static IEnumerable<RecodeTask> FolderThenStep(ScriptedJobVM job, List<StepTask> later)
        {
            yield return new CreateFolderTask(job.Job.TargetPath);
            var step = new StepTask(1);
            later.Add(step);
            yield return step;
        }

        [Fact]
        public void ProgressSumsFinishedRangesAndRunningShareWhilePauseResumeAndStopFollowTheTask()
        {
            // Trace: the finished StepTask gives 0.25, and GatedTask reports half of its 0.75
            // range, so the job's progress is 0.25 + 0.375 = 0.625.
            var gated = new GatedTask(0.75);
            var job = new ScriptedJobVM(new RecodeJob(), j => new RecodeTask[] { new StepTask(0.25), gated });

            job.Start();

            Assert.True(SpinWait.SpinUntil(() => job.Progress == 0.625, Timeout));
            Assert.True(job.CanPause);
            // Pause and Resume are asserted without waiting, so the job's State must change before
            // these calls return.
            job.Pause();
            Assert.Equal(RecodeJobState.Suspended, job.State);
            job.Resume();
            Assert.Equal(RecodeJobState.Running, job.State);
            // Stop reaches the running task, the job ends Cancelled, and its progress stays where
            // it was at 0.625.
            job.Stop();
            Assert.True(WaitFor(job, RecodeJobState.Cancelled));
            Assert.True(gated.Stopped);
            Assert.Equal(0.625, job.Progress);
        }

        [Fact]
        public void TaskOrTaskListThatThrowsFailsTheJob()
        {
            // An exception from a task's Start and one from the list's enumerator both fail the
            // job, with the exception message as ErrorMessage.
            var throwingTask = new ScriptedJobVM(new RecodeJob(), j => new RecodeTask[] { new ThrowingTask() });
            var throwingList = new ScriptedJobVM(new RecodeJob(), j => BrokenList());

            throwingTask.Start();
            throwingList.Start();

            Assert.True(WaitFor(throwingTask, RecodeJobState.Failed));
            Assert.Equal("engine missing", throwingTask.ErrorMessage);
            Assert.True(WaitFor(throwingList, RecodeJobState.Failed));
            Assert.Equal("no source", throwingList.ErrorMessage);
        }

        private static IEnumerable<RecodeTask> BrokenList()
        {
            // The first task is handed out before the enumerator throws, and the job still fails
            // with the list's message.
            yield return new StepTask(0.5);
            throw new InvalidOperationException("no source");
        }

        [Fact]
        public void RestoreFromCacheGivesBackTheSettingsTheJobLeftTheEditorWith()
        {
            // The job starts out Importing. Setting State to Scheduled after the change to first
            // is the point the test expects RestoreFromCache(false) to return to: the later edit
            // is undone, and Job.JobState reads Scheduled.
            var job = new ScriptedJobVM(new RecodeJob { TargetPath = "new" }, j => new RecodeTask[0]) { State = RecodeJobState.Importing };
            job.Job.TargetPath = "first";
            job.State = RecodeJobState.Scheduled;
            job.Job.TargetPath = "edited";

            job.RestoreFromCache(false);

            Assert.Equal("first", job.Job.TargetPath);
            Assert.Equal(RecodeJobState.Scheduled, job.Job.JobState);
        }

        // As TranscodeFileJobListVM.StartJob and RipDiscJobListVM.StartJob queue a finished editing: while the
        // stack runs, as the NotInitialized jobs it runs next; while it is idle, as jobs that wait for their own
        // Start (a disc job that never ran offers no Resume).
        [Fact]
        public void JobsQueuedByTheListsAreRunNextByTheStackOrWaitForTheirOwnStart()
        {
            // Scheduled and Waiting share the value of NotInitialized, so queued jobs are told
            // apart only by the states below.
            Assert.Equal(RecodeJobState.NotInitialized, RecodeJobState.Scheduled);
            Assert.Equal(RecodeJobState.NotInitialized, RecodeJobState.Waiting);

            // A Stopped file job and a Paused disc job may both Start, but neither offers Resume
            // or Stop.
            var file = new ScriptedJobVM(new RecodeJob(), j => new RecodeTask[0]) { State = RecodeJobState.Stopped };
            var disc = new ScriptedJobVM(new RecodeJob(), j => new RecodeTask[0]) { State = RecodeJobState.Paused };

            foreach (var job in new[] { file, disc })
            {
                Assert.True(job.StartCommand.CanExecute(null));
                Assert.False(job.ResumeCommand.CanExecute(null));
                Assert.False(job.StopCommand.CanExecute(null));
            }
        }

        /// <summary>
        /// Returns false on timeout, so the calling Assert.True fails instead of hanging.
        /// </summary>
        private static bool WaitFor(JobVMBase job, RecodeJobState state)
        {
            return SpinWait.SpinUntil(() => job.State == state, Timeout);
        }

        /// <summary>
        /// GenerateTasksList hands back the function's enumerable without enumerating it, so
        /// iterator methods run step by step as the runner pulls tasks.
        /// </summary>
        private sealed class ScriptedJobVM : JobVMBase
        {
            private readonly Func<ScriptedJobVM, IEnumerable<RecodeTask>> _tasks;

            public ScriptedJobVM(RecodeJob job, Func<ScriptedJobVM, IEnumerable<RecodeTask>> tasks)
                : base(job)
            {
                _tasks = tasks;
            }

            public override IEnumerable<RecodeTask> GenerateTasksList()
            {
                return _tasks(this);
            }
        }

        /// <summary>Does its work inside Start.</summary>
        private sealed class StepTask : RecodeTask
        {
            public StepTask(double progressRange)
                : base(progressRange)
            {
            }

            public bool Started { get; private set; }

            /// <summary>
            /// Started is set before base.Start; the progress test counts a StepTask's whole range
            /// as finished once it is done.
            /// </summary>
            public override void Start()
            {
                Started = true;
                base.Start();
            }
        }

        private sealed class ThrowingTask : RecodeTask
        {
            public ThrowingTask()
                : base(1)
            {
            }

            public override void Start()
            {
                // Throws before touching any task state; the job takes this message as its
                // ErrorMessage.
                throw new InvalidOperationException("engine missing");
            }
        }

        /// <summary>Runs on a thread of its own: half done until stopped, and can pause.</summary>
        private sealed class GatedTask : RecodeTask
        {
            /// <summary>
            /// Set by Stop; the worker thread waits on it for at most Timeout.
            /// </summary>
            private readonly ManualResetEventSlim _stop = new ManualResetEventSlim();

            public GatedTask(double progressRange)
                : base(progressRange)
            {
            }

            public bool Stopped { get; private set; }

            public override bool CanPause
            {
                // Pausing is offered only while running, which makes job.CanPause true while the
                // gated task works.
                get { return TaskState == TaskState.Running; }
            }

            public override void Start()
            {
                // Running is set before the thread starts, so the task already reads as running
                // when Start returns.
                TaskState = TaskState.Running;
                new Thread(() =>
                {
                    // Half of the task's own range: 0.5 × 0.75 = 0.375 of the job.
                    TaskProgress = 0.5;
                    _stop.Wait(Timeout);
                    // Aborted when Stop woke the thread, Done when the wait timed out.
                    TaskState = Stopped ? TaskState.Aborted : TaskState.Done;
                }) { IsBackground = true }.Start();
            }

            public override void Stop()
            {
                // Stopped is set before the event, so the woken thread reports Aborted.
                Stopped = true;
                _stop.Set();
            }

            public override void Pause()
            {
                // Pause and Resume only switch TaskState; the worker thread keeps waiting either
                // way.
                TaskState = TaskState.Paused;
            }

            public override void Resume()
            {
                TaskState = TaskState.Running;
            }
        }
    }
}
