#!/usr/bin/env python3
# Заглушка форума (stand-in): маленький сервер вместо сайта, с которым говорит LannoNix.cs,
# для проверок там, где сайт недоступен. Состояние в памяти. Программа ходит к нему через прокси.
# Запуск: python3 stubs/forum.py [порт]   (по умолчанию 8080, слушает 127.0.0.1)
import hashlib, http.cookies, sys, threading, time, struct, zlib
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import urlsplit, parse_qs

# Пользователи: id -> (имя, пароль, номер аватара или None)
USERS = {
    1: ("Лорва", "пароль1", 5),
    2: ("guest", "guest", None),
    3: ("tester", "qwerty", 2),
}
SALT = "shout"

# Сообщения: (id, id пользователя, дата, время, текст)
messages = []
lock = threading.Lock()


def password_token(password):
    return hashlib.md5((SALT + password).encode("utf-8")).hexdigest()


def blank_png():
    # PNG 1x1, белый пиксель
    def chunk(kind, data):
        return struct.pack(">I", len(data)) + kind + data + struct.pack(">I", zlib.crc32(kind + data))
    return (b"\x89PNG\r\n\x1a\n" + chunk(b"IHDR", struct.pack(">IIBBBBB", 1, 1, 8, 0, 0, 0, 0))
            + chunk(b"IDAT", zlib.compress(b"\x00\xff")) + chunk(b"IEND", b""))


def quote(value):
    return '"' + value.replace("\\", "\\\\").replace('"', '\\"') + '"'


class Handler(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"

    def reply(self, body, content_type="text/html; charset=windows-1251", cookies=()):
        self.send_response(200)
        self.send_header("Content-Type", content_type)
        self.send_header("Content-Length", str(len(body)))
        for cookie in cookies:
            self.send_header("Set-Cookie", cookie)
        self.end_headers()
        self.wfile.write(body)

    def target(self):
        # Строка запроса бывает полным адресом (через прокси) или путём
        url = urlsplit(self.path)
        return url.path, parse_qs(url.query)

    def form(self):
        body = self.rfile.read(int(self.headers.get("Content-Length", 0)))
        return parse_qs(body.decode("ascii"), encoding="cp1251")

    def user(self):
        # Пользователь по кукам vb3userid и vb3password, иначе None
        jar = http.cookies.SimpleCookie(self.headers.get("Cookie", ""))
        try:
            uid = int(jar["vb3userid"].value)
        except (KeyError, ValueError):
            return None
        if uid in USERS and jar.get("vb3password") and jar["vb3password"].value == password_token(USERS[uid][1]):
            return uid
        return None

    def do_GET(self):
        path, query = self.target()
        if path.startswith("/forum/avatar/") or path == "/design/images/nobigavatar.png":
            self.reply(blank_png(), "image/png")
        elif path == "/forum/member.php":
            uid = int(query.get("u", ["0"])[0])
            name, _, avatar = USERS.get(uid, ("", "", None))
            page = "<html><body><h1>%s</h1>" % name
            if avatar is not None:
                page += '<img src="avatar/avatar%d_%d.png" alt="" />' % (uid, avatar)
            self.reply((page + "</body></html>").encode("cp1251"))
        elif path.rstrip("/") == "/forum/shoutbox.php" and query.get("do") == ["main_js"]:
            after = int(query.get("shoutid", ["0"])[0])
            viewer = self.user()
            with lock:
                lines = ["ShoutBox.append(%d,%d,%s,%s,%s,%s,%s,%s);" % (
                    pid, uid, quote(USERS[uid][0]), quote(date), quote(hour), quote(text),
                    "true" if uid == viewer else "false", quote("shout")) for pid, uid, date, hour, text in messages if pid > after]
            self.reply("\n".join(lines).encode("cp1251"))
        else:
            self.reply("<html><body>Форум</body></html>".encode("cp1251"))

    def do_POST(self):
        path, _ = self.target()
        form = self.form()
        if path.rstrip("/") == "/login.php" and form.get("do") == ["login"]:
            name, password = form.get("username", [""])[0], form.get("password", [""])[0]
            cookies = []
            for uid, (user_name, user_password, _) in USERS.items():
                if user_name == name and user_password == password:
                    cookies = ["vb3userid=%d; path=/" % uid, "vb3password=%s; path=/" % password_token(password)]
            self.reply("<html><body>Вход</body></html>".encode("cp1251"), cookies=cookies)
        elif path.rstrip("/") == "/forum/shoutbox.php" and form.get("do") == ["doaddnew"]:
            uid = self.user()
            text = form.get("message", [""])[0]
            if uid is not None and text:
                with lock:
                    now = time.localtime()
                    messages.append((len(messages) + 1, uid, time.strftime("%d.%m.%Y", now), time.strftime("%H:%M", now), text))
            self.reply(b"")
        else:
            self.reply(b"")


if __name__ == "__main__":
    port = int(sys.argv[1]) if len(sys.argv) > 1 else 8080
    ThreadingHTTPServer(("127.0.0.1", port), Handler).serve_forever()
