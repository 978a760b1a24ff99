/*
 * Checks, without any network call, how backup model objects become planner restore bodies and the
 * small rules of the planner model classes. RestoreTask, RestoreDetails and RestoreComment take
 * model objects and expose dictionaries or thread posts shaped for the planner API.
 */
using System.Collections.Generic;
using System.Linq;
using RaldeTro.Helper;
using RaldeTro.Model;
using Xunit;

namespace BackEnd.Tests
{
    public class PlannerModelTests
    {
        [Fact]
        public void RestoreBodiesFollowTheSource()
        {
            var task = new PlannerTask
            {
                details = new Details
                {
                    checkListItems = new List<CheckListItem> { new CheckListItem { title = "A" }, new CheckListItem { title = "B", isChecked = true } },
                    attatchments = new List<Attachment> { new Attachment { link = "['https://files.example/a.pdf']", name = "Offer" } }
                },
                categories = new[] { false, true, true },
                assignmentsIds = new List<string> { "u1", "u2" }
            };

            // categories counts from zero but names count from one: true at indexes 1 and 2 gives
            // category2 and category3, and the false at index 0 is dropped. Assignee ids become
            // the assignment keys in their order.
            var restoreTask = new RestoreTask(task);
            Assert.Equal(new[] { "category2", "category3" }, restoreTask.appliedCategories.Keys);
            Assert.Equal(new[] { "u1", "u2" }, restoreTask.assignments.Keys);

            var details = new RestoreDetails(task.details);
            // Checklist entries keep their order, and an unset isChecked reads as False.
            Assert.Equal(new[] { "A:False", "B:True" }, details.checklist.Values.Select(c => c.title + ":" + c.isChecked));
            Assert.Equal("Offer", details.references["https://files.example/a.pdf"].alias);

            var comments = new List<Comment>
            {
                new Comment { fromName = "Anna", createdDateTime = "2021-03-05T14:07:00Z", innerBody = "First" },
                new Comment { fromName = "Jonas", innerBody = "Second" }
            };
            // All comments join into one post body: for each, the author name, a formatted
            // timestamp, an empty line and the text, every part closed by <br/>. A comment without
            // a timestamp leaves an empty line where the date would be.
            Assert.Equal("Anna<br/>05 March 2021 14:07<br/><br/>First<br/><br/>Jonas<br/><br/><br/>Second<br/><br/>",
                new RestoreComment(comments).threads[0].posts[0].body.content);
        }

        [Fact]
        public void ModelRules()
        {
            // Status maps 0, 50 and 100 percent to German labels, and any other value, such as 25,
            // to an empty string.
            Assert.Equal(new[] { "Nicht begonnen", "In Arbeit", "Erledigt", "" },
                new[] { 0, 50, 100, 25 }.Select(p => new PlannerTask { percentComplete = p }.Status));

            var plan = new Plan();
            Assert.False(plan.IsSelected);
            // A plan counts as selected as soon as any one of its tasks is.
            plan.plannerTasks.value.Add(new PlannerTask { IsSelected = true });
            Assert.True(plan.IsSelected);

            // AttLink removes the brackets and quotes and URL-decodes, so %3A, %2F and %20 become
            // colon, slash and space.
            Assert.Equal("https://files.example/a b.pdf", new Attachment { link = "['https%3A%2F%2Ffiles.example%2Fa%20b.pdf']" }.AttLink);
            // GenerateEndpoint fills each # with the next value in turn; with no values the
            // template comes back unchanged.
            Assert.Equal("groups/g1/plans/p2", GraphServiceHelper.GenerateEndpoint("groups/#/plans/#", new[] { "g1", "p2" }));
            Assert.Equal("me/plans", GraphServiceHelper.GenerateEndpoint("me/plans", new string[0]));
        }
    }
}
