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
    private int mPingSend = 0;

    private Queue<long> history = new Queue<long>();

    public void Ping(string ip)
    {
        Ping mainpingSender = null;
        mPingCounter++;
        try
        {
            mainpingSender = new Ping();

            PingReply mainpingReply = mainpingSender.Send(ip);
            if (mainpingReply.Status == IPStatus.Success)
            {
                CheckPingResult(mainpingReply.RoundtripTime);
            }
            else
            {
                mPingSend++;
                // Failures are stored as 999 ms, so they raise the average latency as well as the
                // failure rate.
                Time(999);
            }
        }
        catch (PingException) // DNS 解析失敗
        {
            mPingSend++;
            Time(999);                        
        }

        finally
        {
            if (mainpingSender != null)
                mainpingSender.Dispose();
        }
    }

    private void CheckPingResult(long aTime)
    {
        Time(aTime);
    }

    private void Time(long aTime)
    {
        // Only the last five samples are kept; the oldest goes first.
        if (history.Count >= 5)
            history.Dequeue();
        history.Enqueue(aTime);
    }

    public void Reset()
    {
        history.Clear();
        mPingSend = 0;
        mPingCounter = 0;
    }

    public float GetFailureRate()
    {
        // Percentage: 2 failures in 8 pings gives 25. Math.Max avoids dividing by zero before any
        // ping.
        return (float)mPingSend / (Math.Max(mPingCounter, 1)) * 100;
    }

    public long GetAverageLatency()
    {
        long empty = 0;
        long time = 0;
        foreach (long t in history)
        {
            empty = t;
            time += empty;
        }
        // Integer division truncates: 10, 20 and 25 give 18; an empty history gives 0.
        return time / Math.Max(history.Count, 1);
    }

    public static async Task PingAllAsync(List<PingResult> aList, string json)
    {
        JObject json_obj = new JObject();
        JToken json_stages = (JToken)json;

        json_obj.Add("stages", json_stages);
        var url = "api/pingmulti?production";
        JObject result;
        try
        {
            result = await ServerClient.GetInstance().GetJsonAsync(url, json_obj, 15);
        }
        catch
        {
            // If the request fails, every node shows "error"; a non-success reply returns with
            // nodes unchanged.
            foreach (PingResult innerStage in aList)
                innerStage.PingText = "error";
            return;
        }
        List<Task<PingReply>> pingTasks = new List<Task<PingReply>>();
        if (!ResponseHelper.IsSuccess(result))
            return;
        var pingDict = JsonConvert.DeserializeObject<Dictionary<string, string>>(result.SelectToken("result").ToString());

        foreach (PingResult innerStage in aList)
        {
            // Hosts the backend did not resolve are not pinged and keep their old values.
            if (pingDict.ContainsKey(innerStage.Host) == false)
                continue;
            innerStage.Region = pingDict[innerStage.Host];

            var innerPing = new Ping();
            innerPing.PingCompleted += new PingCompletedEventHandler((object sender, PingCompletedEventArgs e) =>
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
                innerPing.Dispose();
            });
            // Pings the address the backend returned for this host.
            pingTasks.Add(innerPing.SendTaskAsync(innerStage.Region));
        }

        PingReply[] replies = await TaskEx.WhenAll(pingTasks);
    }
}
