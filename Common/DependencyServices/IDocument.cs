/*
 * Opens a document picker and passes the result to a string callback.
 */
using System;

namespace Common.DependencyServices
{
    public interface IDocument
    {
        void ShowDocumentPicker(Action<string> handler);
    }
}
