/*
 * Tracks pings to a host: total and failed attempt counts plus the last five latencies, with
 * failures recorded as 999. GetFailureRate and GetAverageLatency read that shared state, and Reset
 * clears it. PingAllAsync separately posts the stage list to the server and maps each host to the
 * returned value. It then pings every mapped entry concurrently and writes latency and text back
 * onto each PingResult.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Net.NetworkInformation;
using System.Threading.Tasks;

public class PingMonitor
{
    private int mPingCounter = 0;
    private int mPingFailed = 0;

    /// <summary>
    /// Holds at most five latencies, oldest first, so a 999 failure pulls the average up.
    /// </summary>
    private Queue<long> history = new Queue<long>();

    public void Ping(string ip)
    {
        Ping pingSender = null;
        // Counted before sending, so every attempt enters the rate denominator; exceptions other
        // than PingException still propagate after this.
        mPingCounter++;
        try
        {
            pingSender = new Ping();

            PingReply pingReply = pingSender.Send(ip);
            if (pingReply.Status == IPStatus.Success)
            {
                CheckPingResult(pingReply.RoundtripTime);
            }
            else
            {
                mPingFailed++;
                Record(999);
            }
        }
        catch (PingException) // DNS 解析失敗
        {
            mPingFailed++;
            Record(999);                        
        }

        finally
        {
            if (pingSender != null)
                pingSender.Dispose();
        }
    }

    private void CheckPingResult(long aTime)
    {
        Record(aTime);
    }

    private void Record(long aTime)
    {
        // Drops the oldest value at five, e.g. 10,20,30,40,50 then 60 leaves 20 through 60.
        if (history.Count >= 5)
            history.Dequeue();
        history.Enqueue(aTime);
    }

    public void Reset()
    {
        history.Clear();
        mPingFailed = 0;
        mPingCounter = 0;
    }

    public float GetFailureRate()
    {
        // Max with 1 keeps the divisor nonzero before any ping; 2 failed of 8 gives 25.
        return (float)mPingFailed / (Math.Max(mPingCounter, 1)) * 100;
    }

    public long GetAverageLatency()
    {
        long time = 0;
        foreach (long t in history)
        {
            time += t;
        }
        // Integer division truncates, e.g. 10,20,25 gives 55/3 = 18; an empty history gives 0.
        return time / Math.Max(history.Count, 1);
    }

    public static async Task PingAllAsync(List<PingResult> aList, string json)
    {
        JObject parameters = new JObject();

        parameters.Add("stages", json);
        var url = "api/pingmulti?production";
        JObject result;
        try
        {
            result = await ServerClient.GetInstance().GetJsonAsync(url, parameters, 15);
        }
        catch
        {
            // If the request throws, every entry shows "error" and nothing is pinged.
            foreach (PingResult innerStage in aList)
                innerStage.PingText = "error";
            return;
        }
        List<Task<PingReply>> pingTasks = new List<Task<PingReply>>();
        if (!ResponseHelper.IsSuccess(result))
            return;
        // The "result" token is read as a map from host to ping target.
        var pingDict = JsonConvert.DeserializeObject<Dictionary<string, string>>(result.SelectToken("result").ToString());

        foreach (PingResult innerStage in aList)
        {
            if (pingDict.ContainsKey(innerStage.Host) == false)
                continue;
            innerStage.Region = pingDict[innerStage.Host];

            var innerPing = new Ping();
            innerPing.PingCompleted += (sender, e) =>
            {
                PingReply innerPingReply = e.Reply;
                // A ping that ends without a reply, as on an error, counts as a timeout.
                if (innerPingReply != null && innerPingReply.Status == IPStatus.Success)
                {
                    innerStage.Latency = innerPingReply.RoundtripTime;
                    innerStage.PingText = innerPingReply.RoundtripTime.ToString();                        
                }
                else
                {
                    innerStage.Latency = 999;
                    innerStage.PingText = "Timeout";
                }
                // Each Ping disposes itself once its results are written.
                innerPing.Dispose();
            };
            pingTasks.Add(innerPing.SendTaskAsync(innerStage.Region));
        }

        await TaskEx.WhenAll(pingTasks);
    }
}
