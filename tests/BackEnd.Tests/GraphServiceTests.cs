/*
 * Tests GraphService's fluent request chain (URL, client, verb, body, send) against planner, drive
 * and calendar endpoints, along with its retry after throttling, its user-client failure path and
 * two derived test services. SendAsync yields a string in every case. That string is the response
 * body, the status code name where the assertions expect one, or an empty string when no token
 * could be acquired. Most tests prepare the service through Tenant.AppClient before sending
 * anything, and each test builds a fresh service so no client state is shared between them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Identity.Client;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RaldeTro;
using RaldeTro.Data;
using RaldeTro.Model;
using Xunit;

namespace BackEnd.Tests
{
    public class GraphServiceTests
    {
        [Fact]
        public async Task FluentRequestsCarryPlannerRestoreBodies()
        {
            var service = Tenant.AppClient(new GraphService());
            // The link holds a URL wrapped in brackets and quotes; the details check below expects
            // it to arrive unwrapped as a key of the references object.
            var task = new PlannerTask
            {
                planId = "plan-1",
                title = "Restore me",
                details = new Details
                {
                    description = "From the backup",
                    checkListItems = new List<CheckListItem> { new CheckListItem { title = "First" }, new CheckListItem { title = "Second", isChecked = true } },
                    attatchments = new List<Attachment> { new Attachment { link = "['https://files.example/plan.docx']", name = "Plan" } }
                }
            };

            // RestoreTask shapes the create body from the task, and the id read from the JSON
            // answer builds the URL used by every later call.
            var created = JObject.Parse(await service.ApplicationClient().Url(Tenant.Graph + "planner/tasks")
                .Post(JsonConvert.SerializeObject(new RestoreTask(task))).SendAsync());
            var taskUrl = Tenant.Graph + "planner/tasks/" + created["id"];
            Assert.Equal("Restore me", (string)created["title"]);
            // Details are written by a second request, a PATCH with withETag set, once the task
            // exists; success is reported as the status name, not a body.
            Assert.Equal("NoContent", await service.ApplicationClient().Url(taskUrl + "/details")
                .Patch(JsonConvert.SerializeObject(new RestoreDetails(task.details)), withETag: true).SendAsync());

            var details = JObject.Parse(await service.ApplicationClient().Url(taskUrl + "/details").Get().SendAsync());
            // The checklist comes back as an object keyed by item id, so titles are read from the
            // property values and sorted, making the check independent of key order.
            Assert.Equal(new[] { "First", "Second" }, ((JObject)details["checklist"]).Properties().Select(p => (string)p.Value["title"]).OrderBy(t => t));
            // The unwrapped attachment link is the reference key, and the attachment's name
            // becomes its alias.
            Assert.Equal("Plan", (string)details["references"]["https://files.example/plan.docx"]["alias"]);

            // After the task is deleted, both the task and its details answer NotFound, so
            // removing the task also removes its details.
            Assert.Equal("NoContent", await service.ApplicationClient().Url(taskUrl).Delete(true).SendAsync());
            Assert.Equal("NotFound", await service.ApplicationClient().Url(taskUrl + "/details").Get().SendAsync());
            Assert.Equal("NotFound", await service.ApplicationClient().Url(taskUrl).Get().SendAsync());

            // Put sends only the given slice of the array.
            var file = "users/" + Tenant.Anna + "/drive/root:/notes.bin:/content";
            // Put(bytes, 1, 3) takes three bytes from offset 1, so of 1..5 only 2, 3 and 4 go out;
            // the body is set before the URL and client here, so the chain accepts this order too.
            await service.Put(new byte[] { 1, 2, 3, 4, 5 }, 1, 3).Url(Tenant.Graph + file).ApplicationClient().SendAsync();
            var stored = await Tenant.GetAsync(service, file);
            Assert.Equal(3, (int)stored["size"]);
            // The stored item reports its content as base64, which decodes back to exactly the
            // three sliced bytes.
            Assert.Equal(new byte[] { 2, 3, 4 }, Convert.FromBase64String((string)stored["contentBytes"]));
        }

        [Fact]
        public async Task ThrottledPostIsSentAgainWithItsBody()
        {
            // Binding to port 0 lets the operating system choose a free port, which is read and
            // released so the HttpListener can take it.
            var free = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            free.Start();
            var port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            // Answers the first request with 429 and echoes the content type and body of the next.
            var serve = Task.Run(async () =>
            {
                var first = await listener.GetContextAsync();
                // Retry-After 0 lets the service send again at once; the retry must carry the same
                // body, or the echoed text would not match.
                first.Response.StatusCode = 429;
                first.Response.AddHeader("Retry-After", "0");
                first.Response.Close();
                var second = await listener.GetContextAsync();
                // The second request's content type and body are echoed, space separated, so the
                // result shows exactly what the retry sent.
                var body = Encoding.UTF8.GetBytes(second.Request.ContentType + " " + new StreamReader(second.Request.InputStream).ReadToEnd());
                second.Response.OutputStream.Write(body, 0, body.Length);
                second.Response.Close();
            });
            var service = Tenant.AppClient(new GraphService());

            var result = await service.ApplicationClient().Url("http://127.0.0.1:" + port + "/planner/tasks")
                .Post("{\"title\":\"Again\"}").SendAsync();

            listener.Stop();
            // A posted string goes out as application/json with UTF-8 charset, and keeps that type
            // on the resend.
            Assert.Equal("application/json; charset=utf-8 {\"title\":\"Again\"}", result);
        }

        [Fact]
        public async Task CalendarGivesThePostedEvents()
        {
            var service = Tenant.AppClient(new GraphService());
            foreach (var subject in new[] { "Standup", "Review" })
            {
                await service.ApplicationClient().Url(Tenant.Graph + "users/" + Tenant.Mia + "/events")
                    .Post(JsonConvert.SerializeObject(new { subject })).SendAsync();
            }

            // The exact comparison needs the calendar to hold only the two posted events; sorting
            // removes any dependence on the order the events are returned in.
            var events = await service.GetCalenderEvents(Tenant.Mia);

            Assert.Equal(new[] { "Review", "Standup" }, events.Select(e => e.Subject).OrderBy(s => s));
        }

        [Fact]
        public async Task UserClientWithoutSignInReportsMsalError()
        {
            var app = Tenant.App();
            // The cache directory is the temp path without its trailing slash, a place with no
            // signed-in account for the user client to find.
            app.ApplicationPaths = new ApplicationPaths { MsalCacheDir = Path.GetTempPath().TrimEnd('/') };
            var service = new GraphService();
            service.InitAzureApp(app);
            service.InitUserClient();
            service.SetUserScopes(new[] { "User.Read" });

            // Without a cached account no user token can be had; SendAsync then returns an empty
            // string and keeps the MsalUiRequiredException in LastException instead of throwing.
            var result = await service.UserClient().Url(Tenant.Graph + "me").Get().SendAsync();

            Assert.Equal("", result);
            Assert.IsType<MsalUiRequiredException>(service.LastException);
            // The interactive sign-in can be awaited, and its failure reaches the caller. Its WPF
            // Window parameter is out of the tests' reach, so the call goes through reflection.
            var signIn = Assert.IsAssignableFrom<Task>(typeof(GraphService).GetMethod("AcquireTokenForUserInteractiveAsync").Invoke(service, new object[] { null }));
            // Invoke already returned a Task, so the failure only surfaces when it is awaited
            // here.
            await Assert.ThrowsAnyAsync<Exception>(() => signIn);
        }

        [Fact]
        public async Task TestServicesAnswerOrDelayTheirRequests()
        {
            // ErrorTestService is used with no client setup at all and answers this GET with a
            // fixed text.
            Assert.Equal("task created", await new ErrorTestService().Url(Tenant.Graph + "planner/tasks/t-1").Get().SendAsync());

            // TimeTestService goes through the normal app setup; its request takes at least one
            // second and then reports the plan as NotFound.
            var timed = Tenant.AppClient(new TimeTestService());
            var watch = Stopwatch.StartNew();
            var result = await timed.Url(Tenant.Graph + "planner/plans/p-1").Get().SendAsync();

            Assert.True(watch.ElapsedMilliseconds >= 1000);
            Assert.Equal("NotFound", result);
        }
    }
}
