using NetInterfaces;
using Xunit;

namespace Tests.Foundation
{
    public class ActivityStateTests
    {
        [Fact]
        public void ActivityStartsFinishesAndIsPostponed()
        {
            var s = new ActivityState();
            s.StartAction(RcParameterAction.Reading);
            // The error text is trimmed: " no reply " is stored as "no reply".
            s.FinishError(" no reply ");
            Assert.Equal((OperationResult.Error, "no reply"), (s.Result, s.ActionError));

            // An activity that ended in error is not postponed.
            s.PostponeAction();
            // After an error, FinishPostponedAction changes neither the activity nor the result.
            s.FinishPostponedAction(OperationResult.Sucsess);
            Assert.Equal(RcParameterAction.Reading, s.Activity);
            Assert.Equal(OperationResult.Error, s.Result);

            s.StartAction(ReceiverAction.PostProcessing);
            Assert.Equal((OperationResult.None, ""), (s.Result, s.ActionError));
            // Postponing reports Success at once. The later FinishPostponedAction restores the
            // postponed activity and sets the given result, even though another action started in
            // between.
            s.PostponeAction();
            Assert.Equal(OperationResult.Success, s.Result);
            s.StartAction(RcParameterAction.Writing);
            s.FinishPostponedAction(OperationResult.Fail);
            Assert.Equal(ReceiverAction.PostProcessing, s.Activity);
            Assert.Equal(OperationResult.Fail, s.Result);
        }

        [Fact]
        public void ProgressSwitchesToDownloadingAndKeepsTotalUntilCleared()
        {
            var s = new ActivityState();
            s.StartAction(RcParameterAction.Reading);
            // 1536 bytes are shown as 1.50 KB, and 3 * 1024 * 1024 as 3.00 MB. Any action with
            // progress becomes FwDownloading.
            s.UpdateProgress(1536, 3 * 1024 * 1024, 50);
            Assert.Equal(ReceiverAction.FwDownloading, s.Activity);
            Assert.Equal((50, $"50% ({1.5:0.00} KB / {3.0:0.00} MB)"), (s.Progress, s.ProgressInfo));
            // The total passed here (1) is not shown. The first total, 3.00 MB, is kept until
            // FinishAction clears it.
            s.UpdateProgress(3 * 1024 * 1024, 1, 100);
            Assert.Equal($"100% ({3.0:0.00} MB / {3.0:0.00} MB)", s.ProgressInfo);

            s.FinishAction(OperationResult.Success);
            Assert.Equal((0, ""), (s.Progress, s.ProgressInfo));
            // After clearing, the new total 1000 is taken. Sizes under 1024 are shown in Bytes.
            s.UpdateProgress(10, 1000, 1);
            Assert.Equal($"1% ({10.0:0.00} Bytes / {1000.0:0.00} Bytes)", s.ProgressInfo);

            var d = new DownloadingProgressState();
            d.UpdateProgress(512, 2048, 25);
            // DownloadingProgressState's text has no "%" after the number.
            Assert.Equal((25, $"25 ({512.0:0.00} Bytes / {2.0:0.00} KB)"), (d.Progress, d.ProgressInfo));
        }
    }
}
