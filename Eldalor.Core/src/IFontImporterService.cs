/*
 * Asynchronously turns a list of paths into FaFont objects; the caller's token source lets the
 * work be cancelled.
 */
using Eldalor.Orm;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Eldalor.Core
{
    public interface IFontImporterService
    {
        Task<List<FaFont>> ImportFonts(List<string> paths, CancellationTokenSource tokenSource);
    }
}
