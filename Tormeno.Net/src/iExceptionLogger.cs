/*
 * Exposes an iExceptionLog of T; iInterface and iValidator implement it with T as Exception.
 */
using System;

namespace Tormeno.Net
{
    public interface iExceptionLogger<T> where T : Exception
    {
        iExceptionLog<T> ExceptionLog { get; }
    }
}
