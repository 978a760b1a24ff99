/*
 * Builds a nested object that merges a list of comments into one HTML post: a topic holding one
 * thread, which holds one post. Each comment contributes its sender, date and text separated by
 * line breaks.
 */
using System.Collections.Generic;

namespace RaldeTro.Model
{
    public class RestoreComment
    {
        public Thread[] threads;
        public string topic = "topic";

        public RestoreComment(List<Comment> comments)
        {
           
            threads = new Thread[1] { new Thread(comments) };
        }
    }

    public class Thread
    {
        public Post[] posts;

        public Thread(List<Comment> comments)
        {
           
            posts = new Post[1] { new Post(comments) };
        }
       
    }

    public class Post
    {
        public Body body;
        public Post(List<Comment> comments)
        {
            
            GenerateComment(comments);
        }

        private void GenerateComment(List<Comment> comments)
        {

            body = new Body();

            foreach (var item in comments)
            {
                // Appends per comment. With an empty list, content stays null.
                body.content += item.From + "<br/>" + item.Date + "<br/><br/>" + item.Body + "<br/><br/>";

            }
        }
    }

    public class Body
    {
        public string contentType;
        public string content;

        public Body()
        {
            // The content built by Post is HTML, hence this fixed type.
            contentType = "html";
        }
    }

}
