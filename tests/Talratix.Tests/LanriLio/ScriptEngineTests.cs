using LanriLio.Adapters;
using Xunit;

namespace Talratix.Tests.LanriLio
{
    // The adapter engine over the native shim: a script runs, calls the host and gets its answer;
    // a script that runs past its time budget is stopped and the reason reads back.
    public class ScriptEngineTests
    {
        [Fact]
        public void ScriptCallsHostAndUsesItsResult()
        {
            using var duk = new ScriptEngine();
            string name = null;
            LibWrapper.SyscallHandler handler = () =>
            {
                name = duk.GetString(1);
                duk.PushNumber(duk.GetNumber(2) + duk.GetNumber(3));
                return 1;
            };
            duk.SetSyscallHandler(handler);

            duk.PushString("var r = syscall('add', 2, 3); 'sum=' + r");
            Assert.Equal(0, duk.PEval());
            Assert.Equal("sum=5", duk.GetString(-1));
            Assert.Equal("add", name);
        }

        [Fact]
        public void HostErrorIsThrownIntoTheScript()
        {
            using var duk = new ScriptEngine();
            LibWrapper.SyscallHandler handler = () => duk.SetError(ScriptEngine.ERR_TYPE_ERROR, "bad argument");
            duk.SetSyscallHandler(handler);

            duk.PushString("var m; try { syscall('x'); } catch (e) { m = (e instanceof TypeError) + ':' + e.message; } m");
            Assert.Equal(0, duk.PEval());
            Assert.Equal("true:bad argument", duk.GetString(-1));
        }

        [Fact]
        public void EndlessScriptIsStoppedByItsTimeBudget()
        {
            using var duk = new ScriptEngine();
            duk.PushString("while (true) {}");
            Assert.NotEqual(0, duk.PEval(200));
            Assert.Equal(ScriptEngine.EXEC_TIMEOUT_REASON_MASK_TIME, duk.GetExecTimeoutReason() & ScriptEngine.EXEC_TIMEOUT_REASON_MASK_TIME);
        }
    }
}
