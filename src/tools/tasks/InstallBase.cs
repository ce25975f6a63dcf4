/*
 * Abstract install step that keeps the folder it was built with and does its work in an async run
 * that takes progress and a cancellation token.
 */
using RenroLor.launcher;
using System.Threading;
using System.Threading.Tasks;

namespace RenroLor.tools.tasks {
    public abstract class InstallBase {
        protected string location;

        public InstallBase(string location) {
            this.location = location;
        }

        public abstract Task run(InstallProgress progress, CancellationToken ct);
    }
}
