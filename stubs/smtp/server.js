// Stand-in SMTP server (the support mailbox's server is not on these machines): STARTTLS with
// the certificate in this folder, TLS 1.0 accepted (Mono's SmtpClient uses it), only the user and
// password it is started with, and each received mail written as a .eml file to the mail folder.
// Usage: node server.js <port> <user> <password> <mail folder>
const fs = require("fs");
const path = require("path");
const { SMTPServer } = require("smtp-server");

const [port, user, password, folder] = process.argv.slice(2);
fs.mkdirSync(folder, { recursive: true });
let count = 0;

const server = new SMTPServer({
  key: fs.readFileSync(path.join(__dirname, "key.pem")),
  cert: fs.readFileSync(path.join(__dirname, "cert.pem")),
  minVersion: "TLSv1",
  ciphers: "DEFAULT@SECLEVEL=0",
  authOptional: false,
  onAuth(auth, session, callback) {
    if (auth.username === user && auth.password === password) return callback(null, { user });
    callback(new Error("Invalid username or password"));
  },
  onData(stream, session, callback) {
    const file = path.join(folder, `${Date.now()}_${++count}.eml`);
    stream.pipe(fs.createWriteStream(file)).on("finish", () => callback());
  },
});
server.on("error", (error) => console.error(error.message));
server.listen(Number(port), "127.0.0.1", () => console.log(`smtp server listening on ${port}`));
