using System;

namespace Common.DependencyServices
{
    public interface IDocument
    {
        /// <summary>Lets the user pick a document; the handler gets its local path.</summary>
        void ShowDocumentPicker(Action<string> handler);
    }
}
