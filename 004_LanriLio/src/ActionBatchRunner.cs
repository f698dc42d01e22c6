/*
 * Validates and runs batches of action commands against a protocol. CreateProtocolActionCommandSet
 * turns a protocol request's action data into ActionCommands and wraps them in a SequenceBatch.
 * ExecuteActionCommandSetAsync first rejects an empty batch. It then calls CheckCommandSet to cap
 * the total number of runs and the summed post-delays. Finally it replays every action through the
 * batch's protocol, stopping at the first response that carries an error.
 */
using LanriLio;
using LanriLio.Bridge.Protocols;
using System.Collections.Generic;
using System.Threading.Tasks;

internal static class ActionBatchRunner
{
    /// <summary>
    /// Limits checked by CheckCommandSet; a total exactly equal to a limit passes.
    /// </summary>
    private const int MaxSuccessiveTasks = 200;
    private const int MaxMilliseconds = 10000;

    public static LanriLioError CheckCommandSet(CommandBatch commandSet)
    {
        // Counts every action run across all passes, and the time spent only in post-delays, not
        // in executing the actions. Example: actions with Repeats 3 and 2 and postDelayMs 100 and
        // 50, in a batch with Repeats 4 and postDelayMs 500, give (3+2)*4 = 20 runs and
        // (300+100+500)*4 = 3600 ms, so null is returned.
        int nSuccessiveTasks = 0;
        int nMilliseconds = 0;

        foreach (ActionCommand action in commandSet.onHit)
        {
            nSuccessiveTasks += action.Repeats;
            nMilliseconds += action.postDelayMs * action.Repeats;
        }

        nSuccessiveTasks *= commandSet.Repeats;

        // The batch's own delay follows each pass, so it is added once per pass before
        // multiplying.
        nMilliseconds = (nMilliseconds + commandSet.postDelayMs) * commandSet.Repeats;

        bool tooManyTasks = nSuccessiveTasks > MaxSuccessiveTasks;
        bool tooLong = nMilliseconds > MaxMilliseconds;

        // The run count is checked first, so when both limits are exceeded only that error is
        // returned.
        if (tooManyTasks)
        {
            return new LanriLioError(ResourceStrings.Lookup(21118)
                                     + nSuccessiveTasks
                                     + ResourceStrings.Lookup(21100)
                                     + MaxSuccessiveTasks
                                     ,false);
        }

        if (tooLong)
        {
            return new LanriLioError(ResourceStrings.Lookup(21118)
                                     + nMilliseconds
                                     + ResourceStrings.Lookup(21386)
                                     + MaxMilliseconds,
                                      false);
        }

        return null;
    }

    /// <summary>
    /// Creates a self-sufficient, executable action command set.
    /// </summary>
    /// <param name="protocol">
    /// The protocol to use for the self-sufficient action command set.
    /// </param>
    /// <param name="actionCommandSet">
    /// The action command set to be wrapped.
    /// </param>
    /// <returns>
    /// A self-sufficient, executable action command set.
    /// </returns>
    public static SequenceBatch CreateProtocolActionCommandSet( ProtocolBase protocol
                                                              , InvokeProtocolActionCommand actionCommandSet)
    {
        List<ActionCommand> protocolActions = new List<ActionCommand>();

        // Throws InvalidCastException when the request is not a ProtocolActionRequestBase; the
        // created actions keep their order.
        foreach (ActionCommandData action in ((ProtocolActionRequestBase)actionCommandSet).actions)
        {
            protocolActions.Add((ActionCommand)protocol.CreateProtocolAction( actionCommandSet
                                                                            , action));
        }

        return new SequenceBatch( actionCommandSet
                                , protocol
                                , protocolActions);
    }

    /// <summary>
    /// Executes a protocol's action command set
    /// </summary>
    public static async Task<Response2> ExecuteActionCommandSetAsync( CommandBatch commandSet
                                                                    , Request2 request)
    {
        Response2 response = request.CreateResponse();

        if (commandSet.onHit.Count == 0)
        {
            response.Error = new NetworkError(ResourceStrings.Lookup(21413), false);
            return response;
        }

        LanriLioError error = CheckCommandSet(commandSet);

        if (null != error)
        {
            response.Error = error;
            return response;
        }

        for ( int idx = 0
            ; idx < commandSet.Repeats
            ; ++idx)
        {
            foreach (ActionCommand action in commandSet.onHit)
            {
                for (int jdx = 0
                    ; jdx < action.Repeats; ++jdx)
                {
                    // Only a SequenceBatch executes anything; for other batches the loops just
                    // wait out the delays and the fresh response is returned.
                    if (commandSet is SequenceBatch)
                    {
                        response = await ((SequenceBatch)commandSet).protocol.ExecuteActionAsync(action as TargetedActionCommand);
                    }

                    if (response?.Error != null)
                    {
                        return response;
                    }

                    await Task.Delay(action.postDelayMs);
                }
            }

            await Task.Delay(commandSet.postDelayMs);
        }

        return response;
    }
}
