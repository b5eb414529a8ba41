/*
 * Data shapes for deployment replies. The root holds a status, a code and a message with
 * deployment and policy names, ids and settings objects. UserDeploymentInfo summarises one
 * deployment for a user, and SubscriptionDetails pairs a type string with an option id.
 */
using System.Runtime.Serialization.Json;
using GalviRio;

namespace ObriTo
{
  public class DefaultDeployementMessage
  {
    public DeploymentComputerSettings deploymentComputerSettings { get; set; }
    public PolicySettings policySettings { get; set; }
    public string deployment_name { get; set; }
    public string policy_name { get; set; }
    public string deployment_id { get; set; }
    public string policy_unique_id { get; set; }
  }

  public class DefaultDeployementRoot
  {
    public string status { get; set; }
    public int code { get; set; }
    public DefaultDeployementMessage message { get; set; }
  }

  public class SubscriptionDetails
  {
    public string type { get; set; }
    public int optionId { get; set; } 
  }

  public class UserDeploymentInfo
  {
    public string deployment_id { get; set; }
    public string deployment_name { get; set; }
    public int computer_name_type { get; set; }
    /// <summary>
    /// computer_name and policy_unique_id are typed object, so any JSON value lands there uncast,
    /// and callers must check its runtime type.
    /// </summary>
    public object computer_name { get; set; }
    public string created_date { get; set; }
    public string team_name { get; set; }
    public object policy_unique_id { get; set; }
    public bool defaultDeploymentPackage { get; set; }
  }
}
