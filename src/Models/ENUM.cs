/*
 * Wraps one nested enum with a single status, ACTIVE, valued 1.
 */
namespace EvriMex.Models
{
    public class ENUM
    {
        public enum FUND_STATUS { ACTIVE = 1 }
    }
}
