/*
 * Exposes a token that cancels when the host token cancels or when the user presses one of the
 * given console keys. A background task polls the console about once a second until cancellation.
 * Dispose releases the linked source.
 */
namespace Core;

public class TokenCancellation : IDisposable
{
    private readonly CancellationTokenSource _cts;

    public char[] KeyChar { get; }
    
    public CancellationToken Token => _cts.Token;

    public TokenCancellation(CancellationToken stoppingToken, char[] keyChar)
    {
        _cts = CancellationTokenSource.CreateLinkedTokenSource(stoppingToken);
        KeyChar = keyChar;
        Task.Run(() =>
        {
            while (!_cts.Token.IsCancellationRequested)
            {
                try
                {
                    Thread.Sleep(1000);
                    if(!Console.KeyAvailable) continue;

                    var keyInfo = Console.ReadKey(true);
                    if(!keyChar.Contains(keyInfo.KeyChar)) continue;
                    _cts.Cancel();
                }
                catch
                {
                    // Polling errors, such as KeyAvailable failing when input is redirected, are
                    // ignored and polling goes on.
                    continue;
                }
                // Reached only after Cancel, since every other path continues.
                break;
            }
        }, _cts.Token);
    }
    
    public void Dispose() => _cts.Dispose();
}
