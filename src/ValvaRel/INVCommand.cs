using System;

namespace ValvaRel {
	/// <summary>
	/// A visual-novel script command node. RxRun emits true when the step is done (false values are
	/// ignored by NVRunner); StageName is the path of the stage object the command works on.
	/// </summary>
	public interface INVCommand {
		IObservable<bool> RxRun();
		string StageName { get; }
		string Name();
		bool MustDispose(IDisposable d);
	}
}
