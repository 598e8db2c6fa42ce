/*
 * Contracts for a disposable LibreOffice UNO session, which reaches roots, documents, services,
 * structs and value objects, and for a factory that creates such sessions.
 */
using System;
using ralroto.Models.LibreOffice;

namespace ralroto.Services.LibreOffice
{
    internal interface ILibreOfficeUnoSession : IDisposable
    {
        object GetRoot(string root, LibreOfficeApplicationKind application);

        object GetDocument(LibreOfficeApplicationKind application);

        object CreateService(string serviceName);

        object CreateStruct(string typeName);

        object CreateValueObject();
    }

    internal interface ILibreOfficeUnoSessionFactory
    {
        ILibreOfficeUnoSession Create();
    }
}
