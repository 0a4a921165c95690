/*
 * Contract for a disposable service exposing a parameterless Initialize method.
 */
using System;

namespace FenvaRix.Services;

public interface ISidebarIpcService : IDisposable
{
    void Initialize();
}
