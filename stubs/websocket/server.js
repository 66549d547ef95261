// Stand-in WebSocket device (a device's WebSocket end point is not on these machines):
// answers each message it receives with "Echo: " and the message upper-cased.
// Usage: node server.js [port]   (default 18182)
const { WebSocketServer } = require("ws");

const port = Number(process.argv[2] || 18182);
const server = new WebSocketServer({ host: "127.0.0.1", port });
server.on("connection", (socket) => {
  socket.on("message", (data) => socket.send("Echo: " + data.toString().toUpperCase()));
});
server.on("listening", () => console.log(`websocket device listening on ${port}`));
