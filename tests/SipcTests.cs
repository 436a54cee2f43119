using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using Imps.Base.Sipc;
using Imps.Client.Core;
using Imps.Common;
using Xunit;

namespace Tests
{
	// The SIP-C layer (Imps/src/Base/Sipc) with messages built as User.InnerCreateSipcRequest,
	// User.CreateSipResponse and LoginActions.SipcAuth build them, and the REGISTER digest.
	public class SipcTests
	{
		const string Domain = "fetion.com.cn", Sid = "900001";

		static SipcRequest Register(int cSeq, string body)
		{
			SipcRequest req = new SipcRequest("R", Domain);
			req.AddHeader(new SipcFromHeader(Sid));
			req.AddHeader(new SipcCallIdHeader(7));
			req.AddHeader(new SipcCSeqHeader(cSeq, "R"));
			req.Body = body;
			return req;
		}

		static SipcParser Parser(List<SipcMessage> got)
		{
			SipcParser parser = new SipcParser();
			parser.RequestReceived += delegate(object sender, SipcRequestReceivedEventArgs e) { got.Add(e.Request); };
			parser.ResponseReceived += delegate(object sender, SipcResponseReceivedEventArgs e) { got.Add(e.Response); };
			return parser;
		}

		static void Feed(SipcParser parser, byte[] data)
		{
			parser.Parse(data, 0, data.Length);
		}

		static byte[] Join(params byte[][] parts)
		{
			List<byte> all = new List<byte>();
			foreach (byte[] part in parts)
			{
				all.AddRange(part);
			}
			return all.ToArray();
		}

		[Fact]
		public void RequestAndResponseAreWrittenAndParsedBack()
		{
			SipcRequest req = Register(2, "<args><device /></args>");
			req.AddHeader(new SipcAuthorizationHeader("Digest", "SHA1-sess", "9F3C", "0A1B", "0A0B0C0D"));
			SipcResponse res = new SipcResponse(401, "Unauthoried");
			res.AddHeader(req.From);
			res.AddHeader(req.CallId);
			res.AddHeader(req.CSeq);
			res.AddHeader(new SipcWWWAuthenticateHeader("Digest algorithm=\"SHA1-sess\",nonce=\"4F2A9C\""));
			Assert.StartsWith("R fetion.com.cn SIP-C/2.0\r\nF: 900001\r\n", req.ToString());

			List<SipcMessage> got = new List<SipcMessage>();
			Feed(Parser(got), Join(req.ToBinary(), res.ToBinary()));

			Assert.Equal(2, got.Count);
			SipcRequest r = Assert.IsType<SipcRequest>(got[0]);
			Assert.Equal(req.ToString(), r.ToString());
			Assert.Equal("R", r.Method);
			Assert.Equal(Domain, r.Uri);
			Assert.Equal(7, r.CallId.CallId);
			Assert.True(req.CSeq.Equals(r.CSeq));
			SipcAuthorizationHeader a = Assert.IsType<SipcAuthorizationHeader>(r.GetHeaders("A")[0]);
			Assert.Equal("9F3C", a.Response);
			Assert.Equal("0A1B", a.CNonce);
			Assert.Equal("<args><device /></args>", r.Body);

			SipcResponse s = Assert.IsType<SipcResponse>(got[1]);
			Assert.Equal(res.ToString(), s.ToString());
			Assert.Equal(401, s.StatusCode);
			Assert.Equal("Unauthoried", s.ReasonPhrase);
			Assert.Equal("R", s.Method);
			Assert.Equal("4F2A9C", s.WWWAuthenticate.Nonce);
			Assert.Equal("", s.Body);
		}

		[Fact]
		public void AuthenticationValuesKeepAnEqualsSign()
		{
			// A base64 nonce ends in '='; the digest needs it whole.
			Assert.Equal("QUJD==", new SipcWWWAuthenticateHeader("Digest algorithm=\"SHA1-sess\",nonce=\"QUJD==\"").Nonce);
			Assert.Equal("QUJD==", new SipcAuthorizationHeader("Digest response=\"9F3C\",cnonce=\"QUJD==\"").CNonce);
		}

		[Fact]
		public void AddressWithRepeatedOrOnlyOptionDelimitersIsBuilt()
		{
			Assert.Equal("2", new IicUri("sip:900002@" + Domain + ";p=1;p=2").Options["p"]);
			Assert.Equal(IicUriType.Unknown, new IicUri(";;").Type);
		}

		[Fact]
		public void TelAddressDropsARegionCodeOfAnyLength()
		{
			Assert.Equal("61234567", IicUri.CreateTelUri("61234567", 852).MobileNo);
		}

		[Fact]
		public void FromHeaderGivesItsEpidAndKeepsTheUriWhole()
		{
			SipcFromHeader from = new SipcFromHeader("sip:900001@" + Domain + ";p=1", "ab12");
			Assert.Equal("ab12", from.Epid);
			Assert.Equal("sip:900001@" + Domain + ";p=1;epid=ab12", from.Value);
			Assert.Equal("", new SipcFromHeader("sip:900001@" + Domain + ";p=1").Epid);
		}

		[Fact]
		public void PresenceIconsAreBuiltOnFirstUse()
		{
			Assert.NotNull(Imps.Client.Resource.ImpsPresenceIconsEx.Instance);
		}

		[Fact]
		public void SeveralMessagesAndAPartialOneInOneReadComeOutWhole()
		{
			byte[] m1 = Register(1, "<args />").ToBinary();
			byte[] m2 = new SipcResponse(200, "OK").ToBinary();
			byte[] m3 = Register(3, "<args><presence /></args>").ToBinary();
			byte[] heartbeat = { 13, 10 };
			byte[] all = Join(m1, heartbeat, m2, m3);
			int headCut = m1.Length + 2 + m2.Length + 10;          // inside the third message's head
			int bodyCut = all.Length - 5;                          // inside its body

			List<SipcMessage> got = new List<SipcMessage>();
			SipcParser parser = Parser(got);
			parser.Parse(all, 0, headCut);
			Assert.Equal(2, got.Count);
			parser.Parse(all, headCut, bodyCut - headCut);
			Assert.Equal(2, got.Count);
			parser.Parse(all, bodyCut, all.Length - bodyCut);

			Assert.Equal(3, got.Count);
			Assert.Equal(1, got[0].CSeq.Number);
			Assert.Equal(200, ((SipcResponse)got[1]).StatusCode);
			Assert.Equal(3, got[2].CSeq.Number);
			Assert.Equal("<args><presence /></args>", got[2].Body);
			Assert.Equal("", parser.GetUnderlyContent());
		}

		[Fact]
		public void BodyIsCountedInBytes()
		{
			const string body = "<msg>你好，飞信</msg>";
			int bytes = Encoding.UTF8.GetByteCount(body);
			SipcRequest req = Register(1, body);
			Assert.Contains("\r\nL: " + bytes + " \r\n\r\n", req.ToString());

			List<SipcMessage> got = new List<SipcMessage>();
			Feed(Parser(got), Join(req.ToBinary(), Register(2, "<next />").ToBinary()));

			Assert.Equal(2, got.Count);
			Assert.Equal(body, got[0].Body);
			Assert.Equal(bytes, got[0].ContentLength.Length);
			Assert.Equal(2, got[1].CSeq.Number);
			Assert.Equal("<next />", got[1].Body);
		}

		[Theory]
		[InlineData("HELLO fetion\r\nF: 900001\r\n\r\n")]                  // no SIP-C/2.0 on the start line
		[InlineData("SIP-C/2.0 OK\r\nF: 900001\r\n\r\n")]                  // no status code
		[InlineData("R fetion.com.cn SIP-C/2.0\r\nF 900001\r\n\r\n")]      // header without ':'
		[InlineData("SIP-C/2.0 200 OK\r\nL: -1\r\n\r\n")]                  // negative length
		public void MalformedMessageRaisesMessageParsingFailedOnceUntilCleared(string bad)
		{
			List<SipcMessage> got = new List<SipcMessage>();
			SipcParser parser = Parser(got);
			int failed = 0;
			parser.MessageParsingFailed += delegate { failed++; };
			byte[] good = new SipcResponse(200, "OK").ToBinary();

			Feed(parser, Join(good, Encoding.UTF8.GetBytes(bad)));
			Feed(parser, good);

			Assert.Equal(1, failed);
			Assert.Single(got);
			Assert.StartsWith(bad, parser.GetUnderlyContent());
			parser.Clear();
			Feed(parser, good);
			Assert.Equal(2, got.Count);
			Assert.Equal(1, failed);
		}

		static byte[] Sha1(byte[] data)
		{
			using (SHA1 h = SHA1.Create())
			{
				return h.ComputeHash(data);
			}
		}

		static string Hex(byte[] data)
		{
			return BitConverter.ToString(data).Replace("-", "");
		}

		// response = hex(H(hex(H(H(sid ":" domain ":" || secret) || ":" nonce ":" cnonce)) ":" nonce ":" hex(H("REGISTER:" sid))))
		static string Digest(HashAlgorithm h, byte[] secret, string nonce, string cnonce)
		{
			byte[] key = h.ComputeHash(Join(Encoding.UTF8.GetBytes(Sid + ":" + Domain + ":"), secret));
			string ha1 = Hex(h.ComputeHash(Join(key, Encoding.UTF8.GetBytes(":" + nonce + ":" + cnonce))));
			string ha2 = Hex(h.ComputeHash(Encoding.UTF8.GetBytes("REGISTER:" + Sid)));
			return Hex(h.ComputeHash(Encoding.UTF8.GetBytes(ha1 + ":" + nonce + ":" + ha2)));
		}

		[Fact]
		public void DigestResponseFollowsTheRegisterFormula()
		{
			const string pwd = "alice-pass", nonce = "4F2A9C0E11D7B35A";
			byte[] salt = { 0x0A, 0x1B, 0x2C, 0x3D };
			byte[] pwdhash = Join(salt, Sha1(Join(salt, Sha1(Encoding.UTF8.GetBytes(pwd)))));
			Assert.Equal(Hex(pwdhash), User.DoHashPassword(Encoding.UTF8.GetBytes(pwd), salt));

			// SHA1-sess takes the stored hash (hex), MD5-sess the plain password.
			ComputeAuthResponse sha = new ComputeAuthResponse(Sid, Hex(pwdhash), Domain, nonce, true);
			string shaResponse = sha.ComputeResponse();
			Assert.Matches("^[0-9A-F]{32}$", sha.GetCNonce());
			using (SHA1 h = SHA1.Create())
			{
				Assert.Equal(Digest(h, pwdhash, nonce, sha.GetCNonce()), shaResponse);
			}

			ComputeAuthResponse md5 = new ComputeAuthResponse(Sid, pwd, Domain, nonce, false);
			string cnonce = md5.GetCNonce();
			using (MD5 h = MD5.Create())
			{
				Assert.Equal(Digest(h, Encoding.UTF8.GetBytes(pwd), nonce, cnonce), md5.ComputeResponse());
			}
		}
	}
}
