/*
 * Exposes the most recent exception an implementing object recorded, read-only.
 */
using System;

namespace RaldeTro.Interfaces
{
    public interface IGetLastError
    {
        Exception GetLastError { get; }
    }
}
