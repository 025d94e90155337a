/*
 * Event data with no content, marking the end of a discovery search.
 */
using System;

namespace VelviBex.ProjectManagement.Model.UPnP
{
    public class SearchCompleteEventArgs : EventArgs
    {
    }
}
