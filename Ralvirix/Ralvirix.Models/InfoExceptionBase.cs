/*
 * Exception carrying a message and a longer description, which it turns into an Info dialog model
 * capped at a width of 480.
 */
using System;

namespace Ralvirix.Models
{
    public class InfoExceptionBase : Exception
    {
        #region Construction
        protected string _Description;

        public InfoExceptionBase(string message, string description)
            : base(message)
        {
            _Description = description;
        }
        #endregion

        public virtual Info Info => new Info { Headline = Message, Description = _Description, MaxWidth = 480 };
    }
}
