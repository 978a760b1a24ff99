/*
 * Converts a Details object into dictionaries keyed for restoring. Checklist items get new GUID
 * keys and growing order hints, and attachments are keyed by their cleaned link.
 */
using RaldeTro;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace RaldeTro.Model
{
    public class RestoreDetails
    {
        public string description;
        public string previewType;
     
        public Dictionary<string, RestoreChecklistItem> checklist;
        public Dictionary<string, RestoreExternalReferences> references;

        public RestoreDetails(Details details)
        {
            description = details.description;

            checklist = new Dictionary<string, RestoreChecklistItem>();

            string oH = " ";
            foreach (CheckListItem item in details.checkListItems)
            {
                // Each item gets one more "!" than the previous one: the first gets " !" and the
                // second " !!", so the order hints keep the original order.
                oH += "!";
                checklist.Add(System.Guid.NewGuid().ToString(), new RestoreChecklistItem(item,  oH));       
            }

            references = new Dictionary<string, RestoreExternalReferences>();

            foreach (Attachment item in details.attatchments)
            {
                // Strips leading '[' or quote characters and trailing ']' or quote characters, so
                // ['abc'] becomes abc. Two attachments with the same cleaned link make Add throw.
                references.Add(item.link.TrimStart('[', '\'').TrimEnd(']', '\''), new RestoreExternalReferences(item, ""));
            }
        }
    }
    public class RestoreAssingnment
    {
      [JsonProperty(@"@odata.type")]
      public string value = "#microsoft.graph.plannerAssignment";

      public string orderHint = " !";
    }

    public class RestoreChecklistItem
    {
        public bool isChecked;
        public string title;

        [JsonProperty(@"@odata.type")]
        public string value = "#microsoft.graph.plannerChecklistItem";
        public string orderHint;

        public RestoreChecklistItem(CheckListItem cli, string oH)
        {
            isChecked = cli.isChecked;
            title = cli.title;
            orderHint = oH;
        }
    }

}
