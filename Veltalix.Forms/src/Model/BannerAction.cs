/*
 * Reference type holding an action Type, its Content, and a nullable Token flag.
 */
using System;

namespace Veltalix.Forms.Model
{
    public class BannerAction
    {
        public string Type { get; }
        
        public string Content { get; }
        
        /// <summary>
        /// Nullable, so it has three states: true, false or not given.
        /// </summary>
        public bool? Token { get; }

        public BannerAction(string type, string content, bool? token)
        {
            this.Type = type;
            this.Content = content;
            this.Token = token;
        }
    }
}
