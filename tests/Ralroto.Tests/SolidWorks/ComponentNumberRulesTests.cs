/*
 * Checks how ComponentNumberSyncEvaluator classifies a number against registry records built by
 * the Record helper, matching them by number, model id and project.
 */
using System.Collections.Generic;
using ralroto.Models.ComponentNumbers;
using ralroto.Services.ComponentNumbers;
using Xunit;

namespace Ralroto.Tests.SolidWorks
{
    public sealed class ComponentNumberRulesTests
    {
        /// <summary>
        /// Builds each record through FromDictionary from the keys id, number, project and
        /// ralroto_id.
        /// </summary>
        private static ComponentNumberRecord Record(int id, string number, string project, string ralrotoId)
        {
            return ComponentNumberRecord.FromDictionary(new Dictionary<string, object>
            {
                { "id", id }, { "number", number }, { "project", project }, { "ralroto_id", ralrotoId }
            });
        }

        [Fact]
        public void RegistryNumbersAreMatchedToTheModelThatOwnsThem()
        {
            // Records 1 and 2 share a number up to spacing and case, but they belong to different
            // models and projects; record 3 has no model.
            var records = new List<ComponentNumberRecord>
            {
                Record(1, "AB.001  01", "Lift", "other-model"),
                Record(2, "ab.001 01", "", "this-model"),
                Record(3, "AB.002", "Lift", "")
            };

            // Whitespace and case do not matter; the record bound to this model wins.
            Assert.Equal(ComponentNumberSyncState.Registered, ComponentNumberSyncEvaluator.Evaluate(records, " AB.001 01 ", "this-model", null).State);
            // Within the project only another model's record is left: a conflict.
            ComponentNumberSyncMark conflict = ComponentNumberSyncEvaluator.Evaluate(records, "AB.001 01", "this-model", "lift");
            Assert.Equal(ComponentNumberSyncState.Conflict, conflict.State);
            Assert.Equal(1, conflict.Record.Id);
            // A blank project is the default project.
            Assert.Equal(ComponentNumberSyncState.Registered, ComponentNumberSyncEvaluator.Evaluate(records, "AB.001 01", "this-model", " ").State);
            // Record 3 is found with an empty model id and gives Unbound rather than Registered.
            Assert.Equal(ComponentNumberSyncState.Unbound, ComponentNumberSyncEvaluator.Evaluate(records, "AB.002", "", "Lift").State);
            // A number with no record returns the shared Empty mark itself, not a new instance.
            Assert.Same(ComponentNumberSyncMark.Empty, ComponentNumberSyncEvaluator.Evaluate(records, "AB.003", "this-model", null));
        }
    }
}
