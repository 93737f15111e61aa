using System.IO;
using System.Linq;
using System.Text;
using EvveVex.SmartDeployment.Engine.Model;
using EvveVex.SmartDeployment.Engine.Model.Config;
using Xunit;

namespace SmartDeployment.Tests.EngineModel
{
    public class PoolConfiguration : ConfigurationBase
    {
        public string Pool { get; set; }

        public override void Store(StringBuilder storage)
        {
            base.Store(storage);
            StoreString(storage, "Pool", Pool);
        }

        public override bool Restore(string name, string value)
        {
            if (name != "Pool")
                return base.Restore(name, value);
            Pool = RestoreString(value);
            return true;
        }
    }

    public class SampleTemplate : MetaConfigurationTemplate<PoolConfiguration>
    {
        public override string[] Meta => new[]
        {
            "Steps\n\tPrepare|Title=Prepare hosts\n\tDeploy\n.\n" +
            "Actions\n\ta\n\t\tb|Installation\n\t\tc\n\t\t\td|Installation\n\t\t\te|Validation\n\tf|Installation\n.\n" +
            "@Prepare\na^(b,c^(d,e))\n@Deploy\nf\n.\n" +
            "Pool=pool1\n.\n"
        };

        public override void SetMethods()
        {
            SetMethod(new[] { "a^b", "a^c^d", "a^c^e", "f" }, parent => OperationActionResult.Passed);
        }
    }

    public class TemplateTests
    {
        [Fact]
        public void TemplateFromTextIsStoredAndRestored()
        {
            var template = new SampleTemplate();
            template.Default();

            var prepare = template.StepActionMap.GetActions(template.Steps["Prepare"]);
            Assert.Equal(new[] { "a^b", "a^c^d", "a^c^e" }, prepare.Select(a => a.NameKey));
            Assert.IsType<ValidationAction>(template.Actions["a^c^e"].Data);
            Assert.IsType<InstallationAction>(template.Actions["f"].Data);
            Assert.Equal(new[] { "Deploy" }, template.StepActionMap.GetSteps(template.Actions["f"]).Select(s => s.NameKey));
            Assert.Equal("Prepare hosts", template.Steps["Prepare"].Data.Caption);
            Assert.Equal("pool1", template.Configuration.Pool);

            foreach (var action in template.StepActionMap.Select(t => (OperationAction)t.Item2.Data))
                action.SetStatus(OperationActionStatus.Completed, action.Do(new ActionResultArguments()));
            Assert.True(template.Completed);

            var text = new StringBuilder();
            template.StoreContainer(text);
            var restored = new SampleTemplate();
            restored.RestoreContainer(new StringReader(text.ToString()));

            var again = new StringBuilder();
            restored.StoreContainer(again);
            Assert.Equal(text.ToString(), again.ToString());
            Assert.True(restored.Completed);
            Assert.Equal(OperationActionResult.Passed, ((OperationAction)restored.Actions["a^c^d"].Data).Result);
            Assert.Equal("pool1", ((PoolConfiguration)restored.Configuration.Clone()).Pool);
        }

        [Fact]
        public void NotRunActionsLeaveTheTemplateIncomplete()
        {
            var template = new SampleTemplate();
            template.Default();
            var f = (OperationAction)template.Actions["f"].Data;
            f.SetStatus(OperationActionStatus.Completed, OperationActionResult.Failed);

            Assert.False(template.Completed);
            Assert.True(f.IsBad);
        }

        [Theory]
        [InlineData("a^(b,c^(d,e)),f", "a^b|a^c^d|a^c^e|f")]
        [InlineData("(a,b)", "a|b")]
        [InlineData("(a),(b)", "a|b")]
        [InlineData("x^(y^(z))", "x^y^z")]
        public void StepActionMapGrammarExpandsExpressions(string expression, string keys)
        {
            Assert.Equal(keys.Split('|'), StepActionMapGrammar.Parse(expression));
        }
    }
}
