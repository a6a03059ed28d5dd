/// <summary>
/// Groups five settable values: host, display name, region, a long latency and a ping text. Each
/// property just reads or writes its own backing field, with no validation or derived value.
/// </summary>
public class PingResult
{
	private string host;
	private string displayName;
	private string region;
	private long latency;
	private string pingText;
	public string Host
	{
		get
		{
			return  this.host;
		}
		set
		{
			 this.host = value;
		}
	}
	public string DisplayName
	{
		get
		{
			return  this.displayName;
		}
		set
		{
			 this.displayName = value;
		}
	}
	public string Region
	{
		get
		{
			return  this.region;
		}
		set
		{
			 this.region = value;
		}
	}
	public long Latency
	{
		get
		{
			return  this.latency;
		}
		set
		{
			 this.latency = value;
		}
	}
	public string PingText
	{
		get
		{
			return  this.pingText;
		}
		set
		{
			 this.pingText = value;
		}
	}
}
