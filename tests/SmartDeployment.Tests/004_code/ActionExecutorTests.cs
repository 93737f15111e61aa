using System;
using EvveVex.SmartDeployment.Engine.Model;
using Xunit;

namespace SmartDeployment.Tests.EngineModel
{
    public class ActionExecutorTests
    {
        static InstallationAction NewAction(Func<OperationActionResult> main)
        {
            var action = new InstallationAction { Name = "install" };
            action.Methods[OperationActionMethodType.Main] = (parent, e) => main();
            return action;
        }

        static OperationActionResult Do(OperationAction action) => action.Do(new ActionResultArguments());

        [Fact]
        public void PassingPrecheckSkipsTheMainMethod()
        {
            var mainRuns = 0;
            var action = NewAction(() => { mainRuns++; return OperationActionResult.Passed; });
            action.Methods[OperationActionMethodType.PreCheck] = (parent, e) => OperationActionResult.Passed;

            Assert.Equal(OperationActionResult.Skipped, Do(action));
            Assert.Equal(0, mainRuns);
        }

        [Fact]
        public void MainMethodIsRetriedUntilItSucceeds()
        {
            var runs = 0;
            var action = NewAction(() => ++runs == 1 ? throw new InvalidOperationException("not yet") : OperationActionResult.Passed);
            action.Methods[OperationActionMethodType.PreCheck] = (parent, e) => OperationActionResult.Failed;
            action.Methods[OperationActionMethodType.PostCheck] = (parent, e) => OperationActionResult.Passed;
            action.RetryTimeout = 10;

            Assert.Equal(OperationActionResult.Passed, Do(action));
            Assert.Equal(2, runs);
        }

        [Fact]
        public void MainMethodFailingPastItsRetryTimeFails()
        {
            var runs = 0;
            var action = NewAction(() => { runs++; throw new InvalidOperationException("disk busy"); });
            action.RetryTimeout = 1;

            Assert.Equal(OperationActionResult.Failed, Do(action));
            Assert.Equal(2, runs);
            Assert.Equal("disk busy", action.Details.Text);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void FailedMainMethodIsNotRetriedWhenRetryIsOff(bool validation)
        {
            var runs = 0;
            OperationAction action = validation ? new ValidationAction() : new InstallationAction { NoRetryOnFail = true };
            action.Methods[OperationActionMethodType.Main] = (parent, e) => { runs++; return OperationActionResult.Failed; };

            Assert.Equal(OperationActionResult.Failed, Do(action));
            Assert.Equal(1, runs);
        }

        [Fact]
        public void FailingPostcheckFailsTheAction()
        {
            var action = NewAction(() => OperationActionResult.Passed);
            action.Methods[OperationActionMethodType.PostCheck] = (parent, e) => OperationActionResult.Failed;
            action.NoRetry = true;

            Assert.Equal(OperationActionResult.Failed, Do(action));
            Assert.Equal("Postcheck failed (success expected, Failed returned)", action.Details.Text);
        }

        [Fact]
        public void PostcheckExceptionIsReportedInTheDetails()
        {
            var action = NewAction(() => OperationActionResult.Passed);
            action.Methods[OperationActionMethodType.PostCheck] = (parent, e) => throw new TimeoutException("no answer");
            action.NoRetry = true;

            Assert.Equal(OperationActionResult.Failed, Do(action));
            Assert.StartsWith("Postcheck failed (success expected, Failed returned).", action.Details.Text);
            Assert.Contains("System.TimeoutException", action.Details.Text);
            Assert.EndsWith("no answer", action.Details.Text);
        }

        [Fact]
        public void AfterARebootOnlyTheAfterRebootMethodRuns()
        {
            var mainRuns = 0;
            var action = NewAction(() => { mainRuns++; return OperationActionResult.RebootRequested; });
            action.Methods[OperationActionMethodType.AfterReboot] = (parent, e) => OperationActionResult.Warning;

            Assert.Equal(OperationActionResult.RebootRequested, Do(action));
            action.PrepareReboot();
            Assert.Equal(OperationActionResult.Warning, Do(action));
            Assert.Equal(1, mainRuns);
        }

        [Fact]
        public void ActionWithoutMainMethodWarns()
        {
            var action = new InstallationAction();

            Assert.Equal(OperationActionResult.Warning, Do(action));
            Assert.Equal("<action not defined>", action.Details.Text);
        }
    }
}
