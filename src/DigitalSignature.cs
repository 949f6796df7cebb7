using System;
using System.Security.Cryptography;
using System.Text;

namespace TorvaLin
{
  /// <summary>
  /// ディジタル署名クラス
  /// </summary>
  class DigitalSignature
  {
    /// <summary>
    /// ディジタル署名を生成する
    /// </summary>
    /// <param name="message">署名をつける文字列</param>
    /// <param name="privateKey">秘密鍵(XML文字列)</param>
    /// <returns>署名(Base64の文字列)</returns>
    public static string CreateDigitalSignature(string message, string privateKey)
    {
      //文字列をbyte配列に変換する
      byte[] bs = System.Text.Encoding.UTF8.GetBytes(message);

      //SHA256Managedオブジェクトを作成
      SHA256Managed sha256 = new SHA256Managed();
      //ハッシュ値を求める
      byte[] hashValue = sha256.ComputeHash(bs);

      //RSACryptoServiceProviderオブジェクトの作成
      RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();

      //秘密鍵をセットする
      rsa.FromXmlString(privateKey);

      //RSAPKCS1SignatureFormatterオブジェクトを作成
      RSAPKCS1SignatureFormatter f = new RSAPKCS1SignatureFormatter(rsa);
      //署名の変換に使用するハッシュ アルゴリズムを設定
      f.SetHashAlgorithm("SHA256");
      //署名を作成する
      byte[] s = f.CreateSignature(hashValue);

      //署名をBase64の文字列にする
      return Convert.ToBase64String(s);
    }

    /// <summary>
    /// ディジタル署名を検証する
    /// </summary>
    /// <param name="message">ディジタル署名を検証する文字列</param>
    /// <param name="signature">署名(Base64の文字列)</param>
    /// <param name="publicKey">公開鍵(XML文字列)</param>
    /// <returns>署名の検証が成功がどうか</returns>
    public static bool VerifyDigitalSignature(string message, string signature, string publicKey)
    {
      //文字列をbyte配列に変換する
      byte[] bs = System.Text.Encoding.UTF8.GetBytes(message);

      //SHA256Managedオブジェクトを作成
      SHA256Managed sha256 = new SHA256Managed();
      //ハッシュ値を求める
      byte[] hashValue = sha256.ComputeHash(bs);

      //RSACryptoServiceProviderオブジェクトの作成
      RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();

      //公開鍵をセットする
      rsa.FromXmlString(publicKey);

      //RSAPKCS1SignatureDeformatterオブジェクトを作成
      RSAPKCS1SignatureDeformatter deformatter = new RSAPKCS1SignatureDeformatter(rsa);
      //署名の変換に使用するハッシュ アルゴリズムを設定
      deformatter.SetHashAlgorithm("SHA256");
      //署名を検証する
      //戻り値で、署名が正しいかどうか分かる
      return deformatter.VerifySignature(hashValue, System.Convert.FromBase64String(signature));
    }

    /// <summary>
    /// RSA暗号のキーを作成する
    /// 作成された2つのキーは、XML形式の文字列になる
    /// http://msdn.microsoft.com/ja-jp/library/system.security.cryptography.rsacryptoserviceprovider.aspx
    /// </summary>
    /// <param name="publicKey">公開鍵XML文字列</param>
    /// <param name="privateKey">秘密鍵XML文字列</param>
    public static void CreateKeys(out string publicKey, out string privateKey)
    {
      //RSACryptoServiceProviderオブジェクトの作成（2048ビットの鍵）
      RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(2048);

      //公開鍵をXML形式の文字列で取得
      //引数にfalseを指定して、公開鍵を取得
      publicKey = rsa.ToXmlString(false);
      //秘密鍵をXML形式の文字列で取得
      //引数にtrueを指定して、公開鍵と秘密鍵を取得
      privateKey = rsa.ToXmlString(true);
    }
  }
}
