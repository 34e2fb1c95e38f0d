/*
 * Exception that carries the identifier of a claim that could not be found, alongside the message.
 */
namespace CommonKit.Acl
{
    public class AclClaimNotFoundException : AclException
    {
        public AclClaimNotFoundException(string claimId, string message) : base(message)
        {
            this.ClaimId = claimId;
        }

        public string ClaimId { get; set; }
    }
}
