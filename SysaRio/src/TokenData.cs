/*
 * Holds the access token, its lifetime and its type from a token response.
 */
using System;

namespace SysaRio
{
    public class TokenData
    {
        public String Access_Token { get; set; }
        public Int32 Expires_In { get; set; }
        public String Token_Type { get; set; }
    }
}
