/*
 * Data classes shaped like Planner and Graph JSON payloads: groups hold plans, plans hold planner
 * tasks, and tasks hold details, attachments, checklist items and comments. Most types carry an
 * Error field to receive the error object of a response. RestoreTask and RestoreExternalReferences
 * copy a reduced set of task fields, reshaping assignments and categories into dictionaries keyed
 * by id or category name. Read-only wrapper properties turn raw fields into display text such as
 * status labels and formatted dates, and Plan.IsSelected also reports selection of any of its
 * tasks.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace RaldeTro.Model
{
    public class RestoreExternalReferences
    {
        public string alias;
        [Newtonsoft.Json.JsonProperty("@odata.type")]
        public string value = "#microsoft.graph.plannerExternalReference";

        public string type = "Other";

       
        /// <summary>
        /// Takes the alias from the attachment's name.
        /// </summary>
        public RestoreExternalReferences(Attachment a, string pP)
        {
            
            alias = a.name;
        }
    }

    public class RestoreTask
    {

        public string planId;
        public string bucketId;
        public string title;
        public string startDateTime;
        public string dueDateTime;
        public int percentComplete;
        public string description;
        public string conversationThreadId; 
        public Dictionary<string, RestoreAssingnment> assignments;

        public Dictionary<string, bool> appliedCategories;


        /// <summary>
        /// t.details and t.assignmentsIds must be non-null: a null details throws at the
        /// description copy, and a duplicate id in assignmentsIds makes Add throw
        /// ArgumentException.
        /// </summary>
        public RestoreTask(PlannerTask t)
        {

            this.planId = t.planId;
            this.bucketId= t.bucketId;
            this.title= t.title;
            this.startDateTime= t.startDateTime;
            this.dueDateTime= t.dueDateTime;
            this.percentComplete= t.percentComplete;

            this.description = t.details.description;

            this.conversationThreadId = t.conversationThreadId;
            assignments = new Dictionary<string, RestoreAssingnment>();
            // Each assignee id maps to a new, default RestoreAssingnment.
            foreach (var id  in t.assignmentsIds)
            {
                RestoreAssingnment asgmt = new RestoreAssingnment();

                assignments.Add(id, asgmt);
            }

            appliedCategories = new Dictionary<string, bool>(); 

           
            if (t.categories != null)
            {

                // Only true flags are added, named from 1: categories {false, true, true} yields
                // category2 and category3, both true. Null categories leave the dictionary empty.
                for (int i = 0; i < t.categories.Length; i++)
                {
                    if (t.categories[i])
                    {
                        appliedCategories.Add("category" + (i + 1).ToString(), t.categories[i]);
                    }
                }
            }
            

        }

    }


    /// <summary>
    /// Basisklasse für Planner usw
    /// </summary>
    public class ObjectList<T>
    {
        public List<T> value;
        public Error error;
        public ObjectList()
        {
            // Starts value as an empty list rather than null, so callers can enumerate it at once.
            value = new List<T>();
        }
    }


    public class Group
    {
		public string id;
        public string displayName;
        public string onPremisesDomainName;
        public bool securityEnabled;
		public Error error;

        public string GroupName { get { return displayName; } }


        public bool IsSelected { get; set; }

        /// <summary>
        /// Pläne werden zusätzlich geladen. Durch fehlende IDs liefert GraphAPi nicht initial Daten
        /// </summary>
        public ObjectList<Plan> plans = new ObjectList<Plan>();
        
    }

    public class Plan
    {
        public string title;
		public string id;
        public ObjectList<PlannerTask> plannerTasks;
        /// <summary>
        /// Eigene Zusatzinformation die der Https Response fehlt
        /// über das taskboardFormat: Link "https://graph.microsoft.com/beta/planner/buckets?$filter=planId eq 'ID...."
        /// </summary>
        public List<string> bucketNames;

        public Error error;


        private bool _isSelected;
        public string PlanName { get { return title; } }


        /// <summary>
        /// With the own flag false, the plan still reads as selected if any task in
        /// plannerTasks.value is selected, so clearing the flag does not hide a selected task. With
        /// the flag true, the tasks are not checked. plannerTasks and its value must be non-null.
        /// </summary>
        public bool IsSelected
        {
            get
            {
                if (_isSelected != true)
                {
                    //erst checken ob nicht Unterelement durch benutzer gesetzt wurde
                    foreach (var item in plannerTasks.value)
                    {
                        if (item.IsSelected)
                            return true;
                    }
                    return false;
                }
                else
                    return _isSelected;
            }
            set { _isSelected = value; }
        }
        public string[] Categories { get; set; }

        public string GroupId { get; set; } //zu welcher der Group gehört dieser Plan


        public Plan()
        {

            // Creating both lists here lets IsSelected and other callers enumerate them without
            // null checks.
            plannerTasks = new ObjectList<PlannerTask>();
            bucketNames = new List<string>();

        }
    }

    public class Bucket
    {

        public string name;
        public string planId;
        public string id;
        public string BucketName { get { return name; } }

    }

    public class PlannerTask : ISelectable
    {
        public string id;
        public string planId;
        public string bucketId;
        public string title;
        public string startDateTime;
        public string dueDateTime;
        public int percentComplete;
        public string hasDescription;
        public Details details;
        public string conversationThreadId;
        public string groupId;
        public string bucketName;
        public string createdDateTime;
        public object assignments;
        /// <summary>
        /// assignments and appliedCategories hold the raw JSON objects, while categories and
        /// assignmentsIds hold the parsed forms that RestoreTask reads; categories[i] corresponds
        /// to category(i+1).
        /// </summary>
        public object appliedCategories;
        public bool[] categories;
        public List<string> assignmentsIds;
        public string userName;
        public List<Comment> comments;

        public Error error;


        public PlannerTask()
        {
            // Empty lists rather than null, so RestoreTask can iterate assignmentsIds on a new
            // task.
            comments = new List<Comment>();
            assignmentsIds = new List<string>();
        }

        public string TaskName { get { return this.title; } }

        /// <summary>
        /// Only 0, 50 and 100 map to labels (not started, in progress, done); any other value, such
        /// as 25, gives an empty string.
        /// </summary>
        public string Status { get
            {
                string state = "";
                switch(this.percentComplete)
                {
                    case 0:
                        state = "Nicht begonnen";
                        break;
                    case 50:
                        state = "In Arbeit";
                        break;
                    case 100:
                        state = "Erledigt";
                        break;
                    

                }

                return state;
            }
        }


        public bool IsSelected { get; set; }
        public string Name { get { return title; } }
    }






    public class User
    {
        public string displayName;
        public string id;
 
		public Error error;
    }

    public class Details
    {
        public string description;
        public string id;
        public List<CheckListItem> checkListItems;
        public object references;
        public List<Attachment> attatchments;
        public Error error;
        public Details()
        {
            attatchments = new List<Attachment>();
        }
    }

    public class Attachment
    {
        public string link;
        public string name;

        //! Anhänge haben keine IDs, Aber als Objekt wird zuerst "[" abgeschnitten und dann am Anfang und Ende ' unsichtbare Anführungszeichen!
        public string AttLink { get {
                // Strips leading '[' and quote characters and trailing ']' and quote characters,
                // then undoes percent-encoding: "['a%20b']" becomes "a b". A null link throws. The
                // setter discards assigned values.
                return Uri.UnescapeDataString(link.TrimStart('[', '\'').TrimEnd(']', '\'')); } set { } }
        public string AttName { get => name; set { } }

    }

    public class CheckListItem
    {
        public string id;
        public bool isChecked;
        public string title;
        public Error error;

        /// <summary>
        /// The empty setters discard writes; the values come only from title and isChecked.
        /// </summary>
        public string ItemName { get => title; set { } }
        public bool Checked { get => isChecked; set { } }
    }

    public class Comment
    {
        public string id;
        public string topic;
        public bool hasAttachments;
        public string createdDateTime;
        public object body;
        public object from;

        public string fromName;
        public string innerBody;
        public string Body { get => innerBody; set { } }
        public string From { get => fromName; set { } }
        /// <summary>
        /// Expects text of the form YYYY-MM-DDTHH:MM:SS and returns "DD &lt;month name&gt; YYYY
        /// HH:MM". Null or empty input gives an empty string, and non-empty text without a 'T'
        /// throws IndexOutOfRangeException.
        /// </summary>
        public string Date
        {
            get
            {
                if (createdDateTime != null)
                {
                    if (createdDateTime != "")
                    {
                        var date = createdDateTime.Split('T')[0];
                        var time = createdDateTime.Split('T')[1];

                        string[] tokens = date.Split('-');
                        string[] tokensTimes = time.Split(':');



                        DateTimeFormatInfo mfi = new DateTimeFormatInfo();
                        // A new DateTimeFormatInfo uses invariant culture, so month token "03"
                        // becomes 3 and then "March", in English.
                        String strMonthName = mfi.GetMonthName(Convert.ToInt32(tokens[1]));

                        return tokens[2] + " " + strMonthName + " " + tokens[0]+" "+tokensTimes[0]+":"+tokensTimes[1];
                    }
                }

                return "";
           
            }
            set { }
        }
    }

    /// <summary>
    /// The nested error field lets Graph's wrapped {"error":{"code","message"}} shape deserialise
    /// one level down.
    /// </summary>
    public class Error
    {
        public string code;
		public string message;
        public Error error;
    }

    /// <summary>
    /// Field names match an OAuth token response; every value, including the expiry fields, is kept
    /// as a string.
    /// </summary>
    public class Access
    {
        public string token_type;
        public string scope;
        public string expires_in;
        public string ext_expires;
        public string expires_on;
        public string not_before;
        public string resource;
        public string access_token;
        public string refresh_token;
        public string id_token;

        public Error error;
    }


}
